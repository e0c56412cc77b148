/*
 * Masks card numbers and magnetic-stripe track data. MaskTrack1 and MaskTrack2 each hand their
 * separator set to MaskTrack, which finds the PAN, masks it with MaskPan and stars every character
 * after the separator.
 */
namespace TELNOVO.PaymentTransactionEngine
{
    // ***************************************************************************************
    // *** CARD DATA MASKING | the first 6 and last 4 PAN digits stay, nothing after the separator
    // ***************************************************************************************
    public static class PciDss
    {
        // ***************************************************************************************
        public static string MaskPan(string pan)
        {
            // For 4761739001010119, indices 6 to 11 become '*', giving 476173******0119; a PAN of
            // 10 characters or fewer comes back unchanged because the loop never runs, and a null
            // pan throws.
            char[] masked = pan.ToCharArray();
            for (int i = 6; i < masked.Length - 4; i++)
                masked[i] = '*';

            return new string(masked);
        }

        // ***************************************************************************************
        public static string MaskTrack1(string track1)
        {
            // *** %B4761739001010119^NAME/CARDHOLDER^3012... ***
            return MaskTrack(track1, new char[] { '^' });
        }

        // ***************************************************************************************
        public static string MaskTrack2(string track2)
        {
            // *** ;4761739001010119=3012...? or packed as 4761739001010119D3012... ***
            return MaskTrack(track2, new char[] { '=', 'D' });
        }

        // ***************************************************************************************
        private static string MaskTrack(string track, char[] separators)
        {
            // *** THE PAN STARTS AT THE FIRST DIGIT, AFTER ANY START SENTINEL AND FORMAT CODE ***
            int panStart = 0;
            // With no digit at all, panStart reaches the end, IndexOfAny from there finds nothing
            // and the track comes back unchanged.
            while ((panStart < track.Length) && (char.IsDigit(track[panStart]) == false))
                panStart++;

            int separator = track.IndexOfAny(separators, panStart);
            if (separator < 0)
                return track.Substring(0, panStart) + MaskPan(track.Substring(panStart));

            // Example: ";4761739001010119=3012?" has panStart 1 and '=' at 17, giving
            // ";476173******0119=*****", the separator kept and its 5 trailing characters starred.
            return track.Substring(0, panStart) + MaskPan(track.Substring(panStart, separator - panStart)) + track[separator] + new string('*', track.Length - separator - 1);
        }
    }
}
