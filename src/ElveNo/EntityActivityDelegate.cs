/*
 * Signature for an entity activity, returning a float for the given entity.
 */
namespace ElveNo
{
    public delegate float EntityActivityDelegate(AEntity activeEntity); 
}
