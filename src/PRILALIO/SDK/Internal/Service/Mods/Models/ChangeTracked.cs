namespace PRILALIO.SDK.Internal.Service.Mods.Models;

/// <summary>
/// Wraps an object with a dirty flag, so a sync sends only what changed since it last ran.
/// </summary>
public class ChangeTracked<T>
{
    public ChangeTracked(T trackedObject, bool isDirty = false)
    {
        TrackedObject = trackedObject;
        IsDirty = isDirty;
    }

    public T TrackedObject { get; private set; }
    public bool IsDirty { get; private set; }

    public void Update(T trackedObject)
    {
        TrackedObject = trackedObject;
        IsDirty = true;
    }

    public void MarkClean()
    {
        IsDirty = false;
    }
}
