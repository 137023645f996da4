namespace BACnet
{
    /// <summary>
    /// Single-bit masks for testing and combining flags. (flags &amp; Bits.BIT3) != 0 tests bit 3,
    /// and BIT0 | BIT3 gives 0x9.
    /// </summary>
    public class Bits
    {
        public const uint BIT0 = 1u << 0; //equivalent to 0x00000001
        public const uint BIT1 = 1u << 1; //equivalent to 0x00000002
        public const uint BIT2 = 1u << 2; //equivalent to 0x00000004
        public const uint BIT3 = 1u << 3; //equivalent to 0x00000008
        public const uint BIT4 = 1u << 4; //equivalent to 0x00000010
        public const uint BIT5 = 1u << 5; //equivalent to 0x00000020
        public const uint BIT6 = 1u << 6; //equivalent to 0x00000040
        public const uint BIT7 = 1u << 7; //equivalent to 0x00000080
        public const uint BIT8 = 1u << 8; //equivalent to 0x00000100
        public const uint BIT9 = 1u << 9; //equivalent to 0x00000200
        public const uint BIT10 = 1u << 10; //equivalent to 0x00000400
        public const uint BIT11 = 1u << 11; //equivalent to 0x00000800
        public const uint BIT12 = 1u << 12; //equivalent to 0x00001000
        public const uint BIT13 = 1u << 13; //equivalent to 0x00002000
        public const uint BIT14 = 1u << 14; //equivalent to 0x00004000
        public const uint BIT15 = 1u << 15; //equivalent to 0x00008000
        public const uint BIT16 = 1u << 16; //equivalent to 0x00010000
        public const uint BIT17 = 1u << 17; //equivalent to 0x00020000
        public const uint BIT18 = 1u << 18; //equivalent to 0x00040000
        public const uint BIT19 = 1u << 19; //equivalent to 0x00080000
        public const uint BIT20 = 1u << 20; //equivalent to 0x00100000
        public const uint BIT21 = 1u << 21; //equivalent to 0x00200000
        public const uint BIT22 = 1u << 22; //equivalent to 0x00400000
        public const uint BIT23 = 1u << 23; //equivalent to 0x00800000
        public const uint BIT24 = 1u << 24; //equivalent to 0x01000000
        public const uint BIT25 = 1u << 25; //equivalent to 0x02000000
        public const uint BIT26 = 1u << 26; //equivalent to 0x04000000
        public const uint BIT27 = 1u << 27; //equivalent to 0x08000000
        public const uint BIT28 = 1u << 28; //equivalent to 0x10000000
        public const uint BIT29 = 1u << 29; //equivalent to 0x20000000
        public const uint BIT30 = 1u << 30; //equivalent to 0x40000000
        /// <summary>
        /// Shifting 1u keeps this a positive uint, whereas the int 1 &lt;&lt; 31 would be negative.
        /// </summary>
        public const uint BIT31 = 1u << 31; //equivalent to 0x80000000
    }
}
