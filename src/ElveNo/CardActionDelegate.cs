/*
 * Callback signature for a card action, given the character executing it.
 */
namespace ElveNo
{
    public delegate void CardActionDelegate(AEntityCharacter actionExecutor);
}
