/*
 * Gift store switches for gift wrapping and for listing gift stores.
 */
namespace Calrevel.Connect.Configuration.GiftStore
{
    public interface IGiftStoreSettings
    {
        bool AllowGiftWrapping { get; }

        bool DisplayGiftStores { get; }        
    }
}
