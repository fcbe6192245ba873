/*
 * Turns seat lists into display text. One method hands straight off to the formatting service. The
 * other builds a compact string: it drops null seats, groups seats by row, splits each row into
 * runs of consecutive numeric seat numbers and prints each run as a single seat or a range.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Extensions;

namespace Calrevel.Connect.Formatters
{
    public class SeatFormatter
    {
        public string FormatSeatTextFromSeatInfo(IEnumerable<Seat> seatInfoList, string rowSeatSeparator,
            string seatNotAllocatedText)
        {
            return Services.FormattingService.FormatSeatTextFromSeatInfo(seatInfoList, rowSeatSeparator,
                seatNotAllocatedText);
        }

        public string FormatSeatListToCompact(IEnumerable<Seat> seatList, string seatSeparator = ",", string rowNumberSeparator = "", string blockSeparator = "-")
        {
            // The doubled braces survive this first Format as placeholders, so with the defaults
            // singleSeatFormat is "{0}{1}" and seatBlockFormat is "{0}{1}-{2}".
            string singleSeatFormat = string.Format("{{0}}{0}{{1}}", rowNumberSeparator);
            string seatBlockFormat = string.Format("{{0}}{0}{{1}}{1}{{2}}", rowNumberSeparator, blockSeparator);

            var seatsGroupedByRow = seatList.Where(s => s != null).GroupBy(s => s.RowId);

            // A run of one prints as row plus seat number, and a longer run as row, first number,
            // block separator and last number, so row A runs {1,2,3} and {5} give "A1-3" and "A5".
            var seatFormatList = seatsGroupedByRow.Select(row => new
            {
                row,
                seatGroups = row
                    .OrderBy(seat => seat)
                    .GroupAdjacentBy((a, b) =>
                    {
                        int aNum;
                        int bNum;
                        // Two seats share a run only when both numbers parse as integers and the
                        // second is exactly one more, so a seat with a non-numeric number always
                        // stands alone.
                        if ((int.TryParse(a.SeatNumber, out aNum))
                        && (int.TryParse(b.SeatNumber, out bNum))
                        &&  bNum == (aNum + 1)) return true;
                        return false;
                    })
            }).SelectMany(a => a.seatGroups,
                (a, seatGroup) =>
                    seatGroup.Count() == 1
                        ? string.Format(singleSeatFormat, a.row.Key, seatGroup.First().SeatNumber)
                        : string.Format(seatBlockFormat, a.row.Key, seatGroup.First().SeatNumber,
                            seatGroup.Last().SeatNumber));

            // An empty or all-null seat list gives an empty string.
            return string.Join(seatSeparator, seatFormatList);
        }
    }
}
