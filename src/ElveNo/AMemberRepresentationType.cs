namespace ElveNo
{
    /// <summary>
    /// A representation type dictates how we choose to render particular members of a formation.
    /// </summary>
    public enum AMemberRepresentationType
    {
        MRT_Always,//always render the indicated member children
        MRT_IfMemberPosition,//only render the child if there is an active unit at this member's member position
        /// <summary>
        /// Renders only one of the member's children.
        /// </summary>
        MRT_OneOf,        
        /// <summary>
        /// Renders children at the positions given by name.
        /// </summary>
        MRT_AtNamedPositions,
    }
}
