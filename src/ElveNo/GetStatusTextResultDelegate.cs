/*
 * Callback signature that receives a logged-in flag and the status text.
 */
namespace ElveNo
{
    public delegate void GetStatusTextResultDelegate(bool isLoggedIn, string resultText);
}
