// Stand-in for UnityEngine.Networking's DownloadHandlerScript (headless): the overridable hooks a custom download handler fills in.
namespace UnityEngine.Networking
{
    public class DownloadHandlerScript
    {
        public DownloadHandlerScript()
        {
        }

        protected virtual bool ReceiveData(byte[] data, int dataLength)
        {
            return true;
        }

        protected virtual void ReceiveContentLengthHeader(ulong contentLength)
        {
        }

        protected virtual void CompleteContent()
        {
        }

        protected virtual float GetProgress()
        {
            return 0f;
        }
    }
}
