using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Opaque container for various params for path requests, and for pathfinders (like warnings, faction authorities, etc).
    /// </summary>
    public struct APathRequestParams
    {
        /// <summary>
        /// Whether we should show warning for pathing errors.
        /// </summary>
        public bool ShowWarnings;

        /// <summary>
        /// The entity that is pathing.
        /// </summary>
        public AEntityCharacter PathingEntity;

        /// <summary>
        /// Constructs a new path request params.
        /// </summary>
        /// <param name="pathingEntity"></param>
        /// <param name="showWarnings"></param>
        public APathRequestParams(AEntityCharacter pathingEntity, bool showWarnings = true)
        {
            // A default-constructed struct has ShowWarnings false, unlike this constructor's
            // default of true.
            PathingEntity = pathingEntity;
            ShowWarnings = showWarnings;
        }
    }
}
