namespace App2.Helpers
{
    public class GUI_Utilities
    {
        static public string calculateFrequency(int Freq)
        {
            if (Freq == 0) {
                return "0";
            }
            // Freq is in hundredths, e.g. 10150 gives "101.50"; the remainder is zero-padded,
            // so 10105 gives "101.05".
            return (Freq / 100).ToString() + "." + (Freq % 100).ToString("00");
        }
    }
}
