/*
 * Callback signature that takes AMapCreateParams for creating a game.
 */
namespace ElveNo
{
    public delegate void CreateGameDelegate(AMapCreateParams gameParams);
}
