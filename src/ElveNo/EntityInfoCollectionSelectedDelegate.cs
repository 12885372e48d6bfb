/*
 * Callback signature that receives the id string of the selected entity info.
 */
namespace ElveNo
{
    public delegate void EntityInfoCollectionSelectedDelegate(string selectedEntityInfoID);
}
