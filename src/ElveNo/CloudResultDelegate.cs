/*
 * Callback signature that receives an ACloudServiceResult.
 */
namespace ElveNo
{
    public delegate void CloudResultDelegate(ACloudServiceResult result);
}
