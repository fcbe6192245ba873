/*
 * Returns a forward-only data reader of season pass deal types for a cinema and promotion header
 * code.
 */
using System.Data;

namespace Calrevel.Connect.Deals
{
    public interface ISeasonPassDealTypeRepository
    {
        IDataReader GetSeasonPassDealTypesDataReader(string cinemaId, string promotionHeaderCode);
    }
}
