using System.Collections.Generic;

namespace LormeDor.Devices.KeyboardListener
{
    /// <summary>
    /// Converts virtual key codes to the characters they type in the Latin ("En") or Cyrillic ("Ru") layout.
    /// </summary>
    public static class KeyConverter
    {
        public enum KEY
        {
            TAB = 0x09,
            ENTER = 0x0D,
            SHIFT = 0x10,
            ESCAPE = 0x1B,
            LSHIFT = 0xA0,
            RSHIFT = 0xA1
        }

        private const string Digits = "0123456789";
        private const string ShiftedDigitsEn = ")!@#$%^&*(";
        private const string ShiftedDigitsRu = ")!\"№;%:?*(";

        // OEM keys in the order ; = , - . / ` [ \ ] '
        private static readonly int[] OemKeys = { 0xBA, 0xBB, 0xBC, 0xBD, 0xBE, 0xBF, 0xC0, 0xDB, 0xDC, 0xDD, 0xDE };
        private const string OemEn = ";=,-./`[\\]'";
        private const string ShiftedOemEn = ":+<_>?~{|}\"";
        /// <summary>
        /// Each OEM string must keep the same eleven-character order as OemKeys, since they share
        /// one index.
        /// </summary>
        private const string OemRu = "ж=б-ю.ёх\\ъэ";
        private const string ShiftedOemRu = "Ж+Б_Ю,ЁХ/ЪЭ";
        private const string LettersEn = "abcdefghijklmnopqrstuvwxyz";
        private const string LettersRu = "фисвуапршолдьтщзйкыегмцчня";

        /// <summary>The character the key types, or null for a key that types none.</summary>
        public static char? ToChar(int virtualKey, bool shift, string layout)
        {
            // Only exactly "Ru" picks Cyrillic; any other layout, null included, gives Latin.
            var ru = layout == "Ru";
            if (virtualKey == 0x20)
                return ' ';
            // Shift applies to the top-row digits, e.g. 0x33 with shift gives '#' in En.
            if (virtualKey >= 0x30 && virtualKey <= 0x39)
                return (shift ? (ru ? ShiftedDigitsRu : ShiftedDigitsEn) : Digits)[virtualKey - 0x30];
            // Numpad digits ignore shift and layout.
            if (virtualKey >= 0x60 && virtualKey <= 0x69)
                return Digits[virtualKey - 0x60];
            if (virtualKey >= 0x41 && virtualKey <= 0x5A)
            {
                // Index 0 is the A key (0x41); each Ru letter is what that key types in the
                // Russian layout.
                var letter = (ru ? LettersRu : LettersEn)[virtualKey - 0x41];
                return shift ? char.ToUpper(letter) : letter;
            }
            var oem = System.Array.IndexOf(OemKeys, virtualKey);
            if (oem >= 0)
                return (ru ? (shift ? ShiftedOemRu : OemRu) : (shift ? ShiftedOemEn : OemEn))[oem];
            return null;
        }

        public static bool IsShift(int virtualKey) =>
            virtualKey == (int)KEY.SHIFT || virtualKey == (int)KEY.LSHIFT || virtualKey == (int)KEY.RSHIFT;
    }
}
