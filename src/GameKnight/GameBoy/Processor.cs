/*
 * Interprets Game Boy CPU machine code. Run turns elapsed time into a cycle budget. It then
 * fetches the opcode byte at PC and looks up its Opcode entry; after a 0xCB byte, the next byte
 * selects from TableCB instead. It calls the entry's handler and subtracts the base cycles plus
 * any extra the handler returns. Handlers are static methods of the nested Opcode class; they
 * decode registers, bits and conditions from the opcode's bit fields and read operands by
 * advancing PC. All registers live in five overlaid RegisterPair structs, with byte and flag
 * properties on top, while interrupt enabling and halting are bits in IFF that Run checks after
 * every instruction.
 */
using static GameKnight.GameBoy.Register;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace GameKnight.GameBoy
{
    public class Processor : IProcessor, ISerializable
    {
        /// <summary>
        /// Overlays a 16-bit register pair with its two bytes, so either view can be read or
        /// written without shifting. With little-endian byte order, Value 0x01B0 gives UpperByte
        /// 0x01 and LowerByte 0xB0. A byte write changes Value at once, which is how the A, F and C
        /// properties alias AF and BC.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct RegisterPair
        {
            /// <summary>
            /// LowerByte and Value share offset 0, so storing one byte leaves the other byte of the
            /// pair untouched.
            /// </summary>
            [FieldOffset(0)]
            public byte LowerByte;
            [FieldOffset(1)]
            public byte UpperByte;
            [FieldOffset(0)]
            public ushort Value;

            /// <summary>
            /// Both byte fields are assigned first because a struct constructor must assign every
            /// field. The final Value store overwrites them, so only the argument matters.
            /// </summary>
            public RegisterPair(ushort Value)
            {
                this.LowerByte = 0;
                this.UpperByte = 0;
                this.Value = Value;
            }
        }

        /// <summary>
        /// Describes one instruction encoding: its value, handler, base cycle cost and a mnemonic
        /// template. The template drives both disassembly and the operand size. Instances exist
        /// only in the two static tables, and handlers receive the Processor they act on.
        /// </summary>
        protected class Opcode
        {
            /// <summary>
            /// Operand width after the opcode bytes, derived from the template's placeholders in
            /// the constructor. Size adds 1 byte for Immediate and 2 for ImmediateExtended.
            /// </summary>
            [Flags]
            public enum AddressModes
            {
                None = 0,
                Immediate = 1 << 0,
                ImmediateExtended = 1 << 1
            }

            /// <summary>
            /// Order matches bits 3-4 of the conditional opcodes: 0xC2 gives (0xC2 &gt;&gt; 3)
            /// &amp; 3 = 0 (NZ) and 0xDA gives 3 (C). ToString uses the same cast to name the
            /// condition.
            /// </summary>
            public enum Conditions
            {
                NZ,
                Z,
                NC,
                C
            }

            /// <summary>
            /// Handler signature. The returned int is extra cycles on top of Cycles, which only
            /// conditional branches use when they are taken.
            /// </summary>
            public delegate int Delegate(Processor Processor, Opcode Opcode);

            /// <summary>
            /// Scratch pair for 8-bit arithmetic. The sum or difference is stored as 16 bits, so
            /// UpperByte shows a carry or borrow and LowerByte is the byte result. It is static, so
            /// every Processor shares it, and no handler reads it from an earlier call.
            /// </summary>
            private static RegisterPair Temp = new RegisterPair(0);

            /// <summary>
            /// Lookup for DAA, indexed by A with carry, half-carry and negative as bits 8, 9 and
            /// 10, so indices run 0 to 0x7FF. Each entry is a whole AF value, so DAA replaces A and
            /// every flag bit in one store.
            /// </summary>
            private static readonly ushort[] DAA_Table = new ushort[]
            {
                128, 256, 512, 768, 1024, 1280, 1536, 1792, 2048, 2304, 4128, 4384, 4640, 4896, 5152, 5408,
                4096, 4352, 4608, 4864, 5120, 5376, 5632, 5888, 6144, 6400, 8224, 8480, 8736, 8992, 9248, 9504,
                8192, 8448, 8704, 8960, 9216, 9472, 9728, 9984, 10240, 10496, 12320, 12576, 12832, 13088, 13344, 13600,
                12288, 12544, 12800, 13056, 13312, 13568, 13824, 14080, 14336, 14592, 16416, 16672, 16928, 17184, 17440, 17696,
                16384, 16640, 16896, 17152, 17408, 17664, 17920, 18176, 18432, 18688, 20512, 20768, 21024, 21280, 21536, 21792,
                20480, 20736, 20992, 21248, 21504, 21760, 22016, 22272, 22528, 22784, 24608, 24864, 25120, 25376, 25632, 25888,
                24576, 24832, 25088, 25344, 25600, 25856, 26112, 26368, 26624, 26880, 28704, 28960, 29216, 29472, 29728, 29984,
                28672, 28928, 29184, 29440, 29696, 29952, 30208, 30464, 30720, 30976, 32800, 33056, 33312, 33568, 33824, 34080,
                32768, 33024, 33280, 33536, 33792, 34048, 34304, 34560, 34816, 35072, 36896, 37152, 37408, 37664, 37920, 38176,
                36864, 37120, 37376, 37632, 37888, 38144, 38400, 38656, 38912, 39168, 176, 304, 560, 816, 1072, 1328,
                144, 272, 528, 784, 1040, 1296, 1552, 1808, 2064, 2320, 4144, 4400, 4656, 4912, 5168, 5424,
                4112, 4368, 4624, 4880, 5136, 5392, 5648, 5904, 6160, 6416, 8240, 8496, 8752, 9008, 9264, 9520,
                8208, 8464, 8720, 8976, 9232, 9488, 9744, 10000, 10256, 10512, 12336, 12592, 12848, 13104, 13360, 13616,
                12304, 12560, 12816, 13072, 13328, 13584, 13840, 14096, 14352, 14608, 16432, 16688, 16944, 17200, 17456, 17712,
                16400, 16656, 16912, 17168, 17424, 17680, 17936, 18192, 18448, 18704, 20528, 20784, 21040, 21296, 21552, 21808,
                20496, 20752, 21008, 21264, 21520, 21776, 22032, 22288, 22544, 22800, 24624, 24880, 25136, 25392, 25648, 25904,
                24592, 24848, 25104, 25360, 25616, 25872, 26128, 26384, 26640, 26896, 28720, 28976, 29232, 29488, 29744, 30000,
                28688, 28944, 29200, 29456, 29712, 29968, 30224, 30480, 30736, 30992, 32816, 33072, 33328, 33584, 33840, 34096,
                32784, 33040, 33296, 33552, 33808, 34064, 34320, 34576, 34832, 35088, 36912, 37168, 37424, 37680, 37936, 38192,
                36880, 37136, 37392, 37648, 37904, 38160, 38416, 38672, 38928, 39184, 41008, 41264, 41520, 41776, 42032, 42288,
                40976, 41232, 41488, 41744, 42000, 42256, 42512, 42768, 43024, 43280, 45104, 45360, 45616, 45872, 46128, 46384,
                45072, 45328, 45584, 45840, 46096, 46352, 46608, 46864, 47120, 47376, 49200, 49456, 49712, 49968, 50224, 50480,
                49168, 49424, 49680, 49936, 50192, 50448, 50704, 50960, 51216, 51472, 53296, 53552, 53808, 54064, 54320, 54576,
                53264, 53520, 53776, 54032, 54288, 54544, 54800, 55056, 55312, 55568, 57392, 57648, 57904, 58160, 58416, 58672,
                57360, 57616, 57872, 58128, 58384, 58640, 58896, 59152, 59408, 59664, 61488, 61744, 62000, 62256, 62512, 62768,
                61456, 61712, 61968, 62224, 62480, 62736, 62992, 63248, 63504, 63760, 176, 304, 560, 816, 1072, 1328,
                144, 272, 528, 784, 1040, 1296, 1552, 1808, 2064, 2320, 4144, 4400, 4656, 4912, 5168, 5424,
                4112, 4368, 4624, 4880, 5136, 5392, 5648, 5904, 6160, 6416, 8240, 8496, 8752, 9008, 9264, 9520,
                8208, 8464, 8720, 8976, 9232, 9488, 9744, 10000, 10256, 10512, 12336, 12592, 12848, 13104, 13360, 13616,
                12304, 12560, 12816, 13072, 13328, 13584, 13840, 14096, 14352, 14608, 16432, 16688, 16944, 17200, 17456, 17712,
                16400, 16656, 16912, 17168, 17424, 17680, 17936, 18192, 18448, 18704, 20528, 20784, 21040, 21296, 21552, 21808,
                20496, 20752, 21008, 21264, 21520, 21776, 22032, 22288, 22544, 22800, 24624, 24880, 25136, 25392, 25648, 25904,
                1536, 1792, 2048, 2304, 2560, 2816, 3072, 3328, 3584, 3840, 4128, 4384, 4640, 4896, 5152, 5408,
                5632, 5888, 6144, 6400, 6656, 6912, 7168, 7424, 7680, 7936, 8224, 8480, 8736, 8992, 9248, 9504,
                9728, 9984, 10240, 10496, 10752, 11008, 11264, 11520, 11776, 12032, 12320, 12576, 12832, 13088, 13344, 13600,
                13824, 14080, 14336, 14592, 14848, 15104, 15360, 15616, 15872, 16128, 16416, 16672, 16928, 17184, 17440, 17696,
                17920, 18176, 18432, 18688, 18944, 19200, 19456, 19712, 19968, 20224, 20512, 20768, 21024, 21280, 21536, 21792,
                22016, 22272, 22528, 22784, 23040, 23296, 23552, 23808, 24064, 24320, 24608, 24864, 25120, 25376, 25632, 25888,
                26112, 26368, 26624, 26880, 27136, 27392, 27648, 27904, 28160, 28416, 28704, 28960, 29216, 29472, 29728, 29984,
                30208, 30464, 30720, 30976, 31232, 31488, 31744, 32000, 32256, 32512, 32800, 33056, 33312, 33568, 33824, 34080,
                34304, 34560, 34816, 35072, 35328, 35584, 35840, 36096, 36352, 36608, 36896, 37152, 37408, 37664, 37920, 38176,
                38400, 38656, 38912, 39168, 39424, 39680, 39936, 40192, 40448, 40704, 176, 304, 560, 816, 1072, 1328,
                1552, 1808, 2064, 2320, 2576, 2832, 3088, 3344, 3600, 3856, 4144, 4400, 4656, 4912, 5168, 5424,
                5648, 5904, 6160, 6416, 6672, 6928, 7184, 7440, 7696, 7952, 8240, 8496, 8752, 9008, 9264, 9520,
                9744, 10000, 10256, 10512, 10768, 11024, 11280, 11536, 11792, 12048, 12336, 12592, 12848, 13104, 13360, 13616,
                13840, 14096, 14352, 14608, 14864, 15120, 15376, 15632, 15888, 16144, 16432, 16688, 16944, 17200, 17456, 17712,
                17936, 18192, 18448, 18704, 18960, 19216, 19472, 19728, 19984, 20240, 20528, 20784, 21040, 21296, 21552, 21808,
                22032, 22288, 22544, 22800, 23056, 23312, 23568, 23824, 24080, 24336, 24624, 24880, 25136, 25392, 25648, 25904,
                26128, 26384, 26640, 26896, 27152, 27408, 27664, 27920, 28176, 28432, 28720, 28976, 29232, 29488, 29744, 30000,
                30224, 30480, 30736, 30992, 31248, 31504, 31760, 32016, 32272, 32528, 32816, 33072, 33328, 33584, 33840, 34096,
                34320, 34576, 34832, 35088, 35344, 35600, 35856, 36112, 36368, 36624, 36912, 37168, 37424, 37680, 37936, 38192,
                38416, 38672, 38928, 39184, 39440, 39696, 39952, 40208, 40464, 40720, 41008, 41264, 41520, 41776, 42032, 42288,
                42512, 42768, 43024, 43280, 43536, 43792, 44048, 44304, 44560, 44816, 45104, 45360, 45616, 45872, 46128, 46384,
                46608, 46864, 47120, 47376, 47632, 47888, 48144, 48400, 48656, 48912, 49200, 49456, 49712, 49968, 50224, 50480,
                50704, 50960, 51216, 51472, 51728, 51984, 52240, 52496, 52752, 53008, 53296, 53552, 53808, 54064, 54320, 54576,
                54800, 55056, 55312, 55568, 55824, 56080, 56336, 56592, 56848, 57104, 57392, 57648, 57904, 58160, 58416, 58672,
                58896, 59152, 59408, 59664, 59920, 60176, 60432, 60688, 60944, 61200, 61488, 61744, 62000, 62256, 62512, 62768,
                62992, 63248, 63504, 63760, 64016, 64272, 64528, 64784, 65040, 65296, 176, 304, 560, 816, 1072, 1328,
                1552, 1808, 2064, 2320, 2576, 2832, 3088, 3344, 3600, 3856, 4144, 4400, 4656, 4912, 5168, 5424,
                5648, 5904, 6160, 6416, 6672, 6928, 7184, 7440, 7696, 7952, 8240, 8496, 8752, 9008, 9264, 9520,
                9744, 10000, 10256, 10512, 10768, 11024, 11280, 11536, 11792, 12048, 12336, 12592, 12848, 13104, 13360, 13616,
                13840, 14096, 14352, 14608, 14864, 15120, 15376, 15632, 15888, 16144, 16432, 16688, 16944, 17200, 17456, 17712,
                17936, 18192, 18448, 18704, 18960, 19216, 19472, 19728, 19984, 20240, 20528, 20784, 21040, 21296, 21552, 21808,
                22032, 22288, 22544, 22800, 23056, 23312, 23568, 23824, 24080, 24336, 24624, 24880, 25136, 25392, 25648, 25904,
                192, 320, 576, 832, 1088, 1344, 1600, 1856, 2112, 2368, 1088, 1344, 1600, 1856, 2112, 2368,
                4160, 4416, 4672, 4928, 5184, 5440, 5696, 5952, 6208, 6464, 5184, 5440, 5696, 5952, 6208, 6464,
                8256, 8512, 8768, 9024, 9280, 9536, 9792, 10048, 10304, 10560, 9280, 9536, 9792, 10048, 10304, 10560,
                12352, 12608, 12864, 13120, 13376, 13632, 13888, 14144, 14400, 14656, 13376, 13632, 13888, 14144, 14400, 14656,
                16448, 16704, 16960, 17216, 17472, 17728, 17984, 18240, 18496, 18752, 17472, 17728, 17984, 18240, 18496, 18752,
                20544, 20800, 21056, 21312, 21568, 21824, 22080, 22336, 22592, 22848, 21568, 21824, 22080, 22336, 22592, 22848,
                24640, 24896, 25152, 25408, 25664, 25920, 26176, 26432, 26688, 26944, 25664, 25920, 26176, 26432, 26688, 26944,
                28736, 28992, 29248, 29504, 29760, 30016, 30272, 30528, 30784, 31040, 29760, 30016, 30272, 30528, 30784, 31040,
                32832, 33088, 33344, 33600, 33856, 34112, 34368, 34624, 34880, 35136, 33856, 34112, 34368, 34624, 34880, 35136,
                36928, 37184, 37440, 37696, 37952, 38208, 38464, 38720, 38976, 39232, 13392, 13648, 13904, 14160, 14416, 14672,
                16464, 16720, 16976, 17232, 17488, 17744, 18000, 18256, 18512, 18768, 17488, 17744, 18000, 18256, 18512, 18768,
                20560, 20816, 21072, 21328, 21584, 21840, 22096, 22352, 22608, 22864, 21584, 21840, 22096, 22352, 22608, 22864,
                24656, 24912, 25168, 25424, 25680, 25936, 26192, 26448, 26704, 26960, 25680, 25936, 26192, 26448, 26704, 26960,
                28752, 29008, 29264, 29520, 29776, 30032, 30288, 30544, 30800, 31056, 29776, 30032, 30288, 30544, 30800, 31056,
                32848, 33104, 33360, 33616, 33872, 34128, 34384, 34640, 34896, 35152, 33872, 34128, 34384, 34640, 34896, 35152,
                36944, 37200, 37456, 37712, 37968, 38224, 38480, 38736, 38992, 39248, 37968, 38224, 38480, 38736, 38992, 39248,
                41040, 41296, 41552, 41808, 42064, 42320, 42576, 42832, 43088, 43344, 42064, 42320, 42576, 42832, 43088, 43344,
                45136, 45392, 45648, 45904, 46160, 46416, 46672, 46928, 47184, 47440, 46160, 46416, 46672, 46928, 47184, 47440,
                49232, 49488, 49744, 50000, 50256, 50512, 50768, 51024, 51280, 51536, 50256, 50512, 50768, 51024, 51280, 51536,
                53328, 53584, 53840, 54096, 54352, 54608, 54864, 55120, 55376, 55632, 54352, 54608, 54864, 55120, 55376, 55632,
                57424, 57680, 57936, 58192, 58448, 58704, 58960, 59216, 59472, 59728, 58448, 58704, 58960, 59216, 59472, 59728,
                61520, 61776, 62032, 62288, 62544, 62800, 63056, 63312, 63568, 63824, 62544, 62800, 63056, 63312, 63568, 63824,
                208, 336, 592, 848, 1104, 1360, 1616, 1872, 2128, 2384, 1104, 1360, 1616, 1872, 2128, 2384,
                4176, 4432, 4688, 4944, 5200, 5456, 5712, 5968, 6224, 6480, 5200, 5456, 5712, 5968, 6224, 6480,
                8272, 8528, 8784, 9040, 9296, 9552, 9808, 10064, 10320, 10576, 9296, 9552, 9808, 10064, 10320, 10576,
                12368, 12624, 12880, 13136, 13392, 13648, 13904, 14160, 14416, 14672, 13392, 13648, 13904, 14160, 14416, 14672,
                16464, 16720, 16976, 17232, 17488, 17744, 18000, 18256, 18512, 18768, 17488, 17744, 18000, 18256, 18512, 18768,
                20560, 20816, 21072, 21328, 21584, 21840, 22096, 22352, 22608, 22864, 21584, 21840, 22096, 22352, 22608, 22864,
                24656, 24912, 25168, 25424, 25680, 25936, 26192, 26448, 26704, 26960, 25680, 25936, 26192, 26448, 26704, 26960,
                28752, 29008, 29264, 29520, 29776, 30032, 30288, 30544, 30800, 31056, 29776, 30032, 30288, 30544, 30800, 31056,
                32848, 33104, 33360, 33616, 33872, 34128, 34384, 34640, 34896, 35152, 33872, 34128, 34384, 34640, 34896, 35152,
                36944, 37200, 37456, 37712, 37968, 38224, 38480, 38736, 38992, 39248, 37968, 38224, 38480, 38736, 38992, 39248,
                64096, 64352, 64608, 64864, 65120, 65376, 192, 320, 576, 832, 1088, 1344, 1600, 1856, 2112, 2368,
                2656, 2912, 3168, 3424, 3680, 3936, 4160, 4416, 4672, 4928, 5184, 5440, 5696, 5952, 6208, 6464,
                6752, 7008, 7264, 7520, 7776, 8032, 8256, 8512, 8768, 9024, 9280, 9536, 9792, 10048, 10304, 10560,
                10848, 11104, 11360, 11616, 11872, 12128, 12352, 12608, 12864, 13120, 13376, 13632, 13888, 14144, 14400, 14656,
                14944, 15200, 15456, 15712, 15968, 16224, 16448, 16704, 16960, 17216, 17472, 17728, 17984, 18240, 18496, 18752,
                19040, 19296, 19552, 19808, 20064, 20320, 20544, 20800, 21056, 21312, 21568, 21824, 22080, 22336, 22592, 22848,
                23136, 23392, 23648, 23904, 24160, 24416, 24640, 24896, 25152, 25408, 25664, 25920, 26176, 26432, 26688, 26944,
                27232, 27488, 27744, 28000, 28256, 28512, 28736, 28992, 29248, 29504, 29760, 30016, 30272, 30528, 30784, 31040,
                31328, 31584, 31840, 32096, 32352, 32608, 32832, 33088, 33344, 33600, 33856, 34112, 34368, 34624, 34880, 35136,
                35424, 35680, 35936, 36192, 36448, 36704, 36928, 37184, 37440, 37696, 13392, 13648, 13904, 14160, 14416, 14672,
                14960, 15216, 15472, 15728, 15984, 16240, 16464, 16720, 16976, 17232, 17488, 17744, 18000, 18256, 18512, 18768,
                19056, 19312, 19568, 19824, 20080, 20336, 20560, 20816, 21072, 21328, 21584, 21840, 22096, 22352, 22608, 22864,
                23152, 23408, 23664, 23920, 24176, 24432, 24656, 24912, 25168, 25424, 25680, 25936, 26192, 26448, 26704, 26960,
                27248, 27504, 27760, 28016, 28272, 28528, 28752, 29008, 29264, 29520, 29776, 30032, 30288, 30544, 30800, 31056,
                31344, 31600, 31856, 32112, 32368, 32624, 32848, 33104, 33360, 33616, 33872, 34128, 34384, 34640, 34896, 35152,
                35440, 35696, 35952, 36208, 36464, 36720, 36944, 37200, 37456, 37712, 37968, 38224, 38480, 38736, 38992, 39248,
                39536, 39792, 40048, 40304, 40560, 40816, 41040, 41296, 41552, 41808, 42064, 42320, 42576, 42832, 43088, 43344,
                43632, 43888, 44144, 44400, 44656, 44912, 45136, 45392, 45648, 45904, 46160, 46416, 46672, 46928, 47184, 47440,
                47728, 47984, 48240, 48496, 48752, 49008, 49232, 49488, 49744, 50000, 50256, 50512, 50768, 51024, 51280, 51536,
                51824, 52080, 52336, 52592, 52848, 53104, 53328, 53584, 53840, 54096, 54352, 54608, 54864, 55120, 55376, 55632,
                55920, 56176, 56432, 56688, 56944, 57200, 57424, 57680, 57936, 58192, 58448, 58704, 58960, 59216, 59472, 59728,
                60016, 60272, 60528, 60784, 61040, 61296, 61520, 61776, 62032, 62288, 62544, 62800, 63056, 63312, 63568, 63824,
                64112, 64368, 64624, 64880, 65136, 65392, 208, 336, 592, 848, 1104, 1360, 1616, 1872, 2128, 2384,
                2672, 2928, 3184, 3440, 3696, 3952, 4176, 4432, 4688, 4944, 5200, 5456, 5712, 5968, 6224, 6480,
                6768, 7024, 7280, 7536, 7792, 8048, 8272, 8528, 8784, 9040, 9296, 9552, 9808, 10064, 10320, 10576,
                10864, 11120, 11376, 11632, 11888, 12144, 12368, 12624, 12880, 13136, 13392, 13648, 13904, 14160, 14416, 14672,
                14960, 15216, 15472, 15728, 15984, 16240, 16464, 16720, 16976, 17232, 17488, 17744, 18000, 18256, 18512, 18768,
                19056, 19312, 19568, 19824, 20080, 20336, 20560, 20816, 21072, 21328, 21584, 21840, 22096, 22352, 22608, 22864,
                23152, 23408, 23664, 23920, 24176, 24432, 24656, 24912, 25168, 25424, 25680, 25936, 26192, 26448, 26704, 26960,
                27248, 27504, 27760, 28016, 28272, 28528, 28752, 29008, 29264, 29520, 29776, 30032, 30288, 30544, 30800, 31056,
                31344, 31600, 31856, 32112, 32368, 32624, 32848, 33104, 33360, 33616, 33872, 34128, 34384, 34640, 34896, 35152,
                35440, 35696, 35952, 36208, 36464, 36720, 36944, 37200, 37456, 37712, 37968, 38224, 38480, 38736, 38992, 39248
            };

            /// <summary>
            /// Unprefixed instructions. Run indexes this table by the fetched byte, so entry i must
            /// have Value i and the table must cover 0x00 to 0xFF. The 0xCB entry is never
            /// dispatched, because Run reads the next byte and goes to TableCB instead.
            /// </summary>
            public static readonly Opcode[] Table = new Opcode[]
            {
                new Opcode( 0x00, NOP, 4, "NOP"),
	            new Opcode( 0x01, LD_R16_N16, 10, "LD %R, %N"),
	            new Opcode( 0x02, LD_mR16_A, 7, "LD (%R), A"),
	            new Opcode( 0x03, INC16, 6, "INC %R"),
	            new Opcode( 0x04, INC8, 4, "INC %r3"),
	            new Opcode( 0x05, DEC8, 4, "DEC %r3"),
	            new Opcode( 0x06, LD_R8_N8, 7, "LD %r3, %n"),
	            new Opcode( 0x07, RLCA, 4, "RLCA"),
	            new Opcode( 0x08, LD_mN16_SP, 15, "LD (%N), SP"),
	            new Opcode( 0x09, ADD_HL_R16, 11, "ADD HL, %R"),
	            new Opcode( 0x0A, LD_A_mR16, 7, "LD A, (%R)"),
	            new Opcode( 0x0B, DEC16, 6, "DEC %R"),
	            new Opcode( 0x0C, INC8, 4, "INC %r3"),
	            new Opcode( 0x0D, DEC8, 4, "DEC %r3"),
	            new Opcode( 0x0E, LD_R8_N8, 7, "LD %r3, %n"),
	            new Opcode( 0x0F, RRCA, 4, "RRCA"),
	            new Opcode( 0x10, STOP, 4, "STOP"),
	            new Opcode( 0x11, LD_R16_N16, 10, "LD %R, %N"),
	            new Opcode( 0x12, LD_mR16_A, 7, "LD (%R), A"),
	            new Opcode( 0x13, INC16, 6, "INC %R"),
	            new Opcode( 0x14, INC8, 4, "INC %r3"),
	            new Opcode( 0x15, DEC8, 4, "DEC %r3"),
	            new Opcode( 0x16, LD_R8_N8, 7, "LD %r3, %n"),
	            new Opcode( 0x17, RLA, 4, "RLA"),
	            new Opcode( 0x18, JR, 12, "JR %e"),
	            new Opcode( 0x19, ADD_HL_R16, 11, "ADD HL, %R"),
	            new Opcode( 0x1A, LD_A_mR16, 7, "LD A, (%R)"),
	            new Opcode( 0x1B, DEC16, 6, "DEC %R"),
	            new Opcode( 0x1C, INC8, 4, "INC %r3"),
	            new Opcode( 0x1D, DEC8, 4, "DEC %r3"),
	            new Opcode( 0x1E, LD_R8_N8, 7, "LD %r3, %n"),
	            new Opcode( 0x1F, RRA, 4, "RRA"),
	            new Opcode( 0x20, JR_CC, 7, "JR %C, %e"),
	            new Opcode( 0x21, LD_R16_N16, 10, "LD %R, %N"),
	            new Opcode( 0x22, LDI_mHL_A, 7, "LDI (HL), A"),
	            new Opcode( 0x23, INC16, 6, "INC %R"),
	            new Opcode( 0x24, INC8, 4, "INC %r3"),
	            new Opcode( 0x25, DEC8, 4, "DEC %r3"),
	            new Opcode( 0x26, LD_R8_N8, 7, "LD %r3, %n"),
	            new Opcode( 0x27, DAA, 4, "DAA"),
	            new Opcode( 0x28, JR_CC, 7, "JR %C, %e"),
	            new Opcode( 0x29, ADD_HL_R16, 11, "ADD HL, %R"),
	            new Opcode( 0x2A, LDI_A_mHL, 7, "LDI A, (HL)"),
	            new Opcode( 0x2B, DEC16, 6, "DEC %R"),
	            new Opcode( 0x2C, INC8, 4, "INC %r3"),
	            new Opcode( 0x2D, DEC8, 4, "DEC %r3"),
	            new Opcode( 0x2E, LD_R8_N8, 7, "LD %r3, %n"),
	            new Opcode( 0x2F, CPL, 4, "CPL"),
	            new Opcode( 0x30, JR_CC, 7, "JR %C, %e"),
	            new Opcode( 0x31, LD_R16_N16, 10, "LD %R, %N"),
	            new Opcode( 0x32, LDD_mHL_A, 7, "LDD (HL), A"),
	            new Opcode( 0x33, INC16, 6, "INC %R"),
	            new Opcode( 0x34, INC8, 11, "INC (HL)"),
	            new Opcode( 0x35, DEC8, 11, "DEC (HL)"),
	            new Opcode( 0x36, LD_mHL_N8, 10, "LD (HL), %n"),
	            new Opcode( 0x37, SCF, 4, "SCF"),
	            new Opcode( 0x38, JR_CC, 7, "JR %C, %e"),
	            new Opcode( 0x39, ADD_HL_R16, 11, "ADD HL, %R"),
	            new Opcode( 0x3A, LDD_A_mHL, 7, "LDD A, (HL)"),
	            new Opcode( 0x3B, DEC16, 6, "DEC %R"),
	            new Opcode( 0x3C, INC8, 4, "INC %r3"),
	            new Opcode( 0x3D, DEC8, 4, "DEC %r3"),
	            new Opcode( 0x3E, LD_R8_N8, 7, "LD %r3, %n"),
	            new Opcode( 0x3F, CCF, 4, "CCF"),
	            new Opcode( 0x40, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x41, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x42, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x43, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x44, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x45, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x46, LD_R8_mHL, 7, "LD %r3, (HL)"),
	            new Opcode( 0x47, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x48, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x49, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x4A, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x4B, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x4C, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x4D, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x4E, LD_R8_mHL, 7, "LD %r3, (HL)"),
	            new Opcode( 0x4F, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x50, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x51, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x52, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x53, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x54, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x55, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x56, LD_R8_mHL, 7, "LD %r3, (HL)"),
	            new Opcode( 0x57, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x58, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x59, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x5A, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x5B, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x5C, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x5D, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x5E, LD_R8_mHL, 7, "LD %r3, (HL)"),
	            new Opcode( 0x5F, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x60, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x61, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x62, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x63, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x64, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x65, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x66, LD_R8_mHL, 7, "LD %r3, (HL)"),
	            new Opcode( 0x67, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x68, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x69, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x6A, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x6B, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x6C, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x6D, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x6E, LD_R8_mHL, 7, "LD %r3, (HL)"),
	            new Opcode( 0x6F, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x70, LD_mHL_R8, 7, "LD (HL), %r0"),
	            new Opcode( 0x71, LD_mHL_R8, 7, "LD (HL), %r0"),
	            new Opcode( 0x72, LD_mHL_R8, 7, "LD (HL), %r0"),
	            new Opcode( 0x73, LD_mHL_R8, 7, "LD (HL), %r0"),
	            new Opcode( 0x74, LD_mHL_R8, 7, "LD (HL), %r0"),
	            new Opcode( 0x75, LD_mHL_R8, 7, "LD (HL), %r0"),
	            new Opcode( 0x76, HALT, 4, "HALT"),
	            new Opcode( 0x77, LD_mHL_R8, 7, "LD (HL), %r0"),
	            new Opcode( 0x78, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x79, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x7A, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x7B, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x7C, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x7D, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x7E, LD_R8_mHL, 7, "LD %r3, (HL)"),
	            new Opcode( 0x7F, LD_R8_R8, 4, "LD %r3, %r0"),
	            new Opcode( 0x80, ADD, 4, "ADD %r0"),
	            new Opcode( 0x81, ADD, 4, "ADD %r0"),
	            new Opcode( 0x82, ADD, 4, "ADD %r0"),
	            new Opcode( 0x83, ADD, 4, "ADD %r0"),
	            new Opcode( 0x84, ADD, 4, "ADD %r0"),
	            new Opcode( 0x85, ADD, 4, "ADD %r0"),
	            new Opcode( 0x86, ADD, 7, "ADD (HL)"),
	            new Opcode( 0x87, ADD, 4, "ADD %r0"),
	            new Opcode( 0x88, ADC, 4, "ADC %r0"),
	            new Opcode( 0x89, ADC, 4, "ADC %r0"),
	            new Opcode( 0x8A, ADC, 4, "ADC %r0"),
	            new Opcode( 0x8B, ADC, 4, "ADC %r0"),
	            new Opcode( 0x8C, ADC, 4, "ADC %r0"),
	            new Opcode( 0x8D, ADC, 4, "ADC %r0"),
	            new Opcode( 0x8E, ADC, 7, "ADC (HL)"),
	            new Opcode( 0x8F, ADC, 4, "ADC %r0"),
	            new Opcode( 0x90, SUB, 4, "SUB %r0"),
	            new Opcode( 0x91, SUB, 4, "SUB %r0"),
	            new Opcode( 0x92, SUB, 4, "SUB %r0"),
	            new Opcode( 0x93, SUB, 4, "SUB %r0"),
	            new Opcode( 0x94, SUB, 4, "SUB %r0"),
	            new Opcode( 0x95, SUB, 4, "SUB %r0"),
	            new Opcode( 0x96, SUB, 7, "SUB (HL)"),
	            new Opcode( 0x97, SUB, 4, "SUB %r0"),
	            new Opcode( 0x98, SBC, 4, "SBC %r0"),
	            new Opcode( 0x99, SBC, 4, "SBC %r0"),
	            new Opcode( 0x9A, SBC, 4, "SBC %r0"),
	            new Opcode( 0x9B, SBC, 4, "SBC %r0"),
	            new Opcode( 0x9C, SBC, 4, "SBC %r0"),
	            new Opcode( 0x9D, SBC, 4, "SBC %r0"),
	            new Opcode( 0x9E, SBC, 7, "SBC (HL)"),
	            new Opcode( 0x9F, SBC, 4, "SBC %r0"),
	            new Opcode( 0xA0, AND, 4, "AND %r0"),
	            new Opcode( 0xA1, AND, 4, "AND %r0"),
	            new Opcode( 0xA2, AND, 4, "AND %r0"),
	            new Opcode( 0xA3, AND, 4, "AND %r0"),
	            new Opcode( 0xA4, AND, 4, "AND %r0"),
	            new Opcode( 0xA5, AND, 4, "AND %r0"),
	            new Opcode( 0xA6, AND, 7, "AND (HL)"),
	            new Opcode( 0xA7, AND, 4, "AND %r0"),
	            new Opcode( 0xA8, XOR, 4, "XOR %r0"),
	            new Opcode( 0xA9, XOR, 4, "XOR %r0"),
	            new Opcode( 0xAA, XOR, 4, "XOR %r0"),
	            new Opcode( 0xAB, XOR, 4, "XOR %r0"),
	            new Opcode( 0xAC, XOR, 4, "XOR %r0"),
	            new Opcode( 0xAD, XOR, 4, "XOR %r0"),
	            new Opcode( 0xAE, XOR, 7, "XOR (HL)"),
	            new Opcode( 0xAF, XOR, 4, "XOR %r0"),
	            new Opcode( 0xB0, OR, 4, "OR %r0"),
	            new Opcode( 0xB1, OR, 4, "OR %r0"),
	            new Opcode( 0xB2, OR, 4, "OR %r0"),
	            new Opcode( 0xB3, OR, 4, "OR %r0"),
	            new Opcode( 0xB4, OR, 4, "OR %r0"),
	            new Opcode( 0xB5, OR, 4, "OR %r0"),
	            new Opcode( 0xB6, OR, 7, "OR (HL)"),
	            new Opcode( 0xB7, OR, 4, "OR %r0"),
	            new Opcode( 0xB8, CP, 4, "CP %r0"),
	            new Opcode( 0xB9, CP, 4, "CP %r0"),
	            new Opcode( 0xBA, CP, 4, "CP %r0"),
	            new Opcode( 0xBB, CP, 4, "CP %r0"),
	            new Opcode( 0xBC, CP, 4, "CP %r0"),
	            new Opcode( 0xBD, CP, 4, "CP %r0"),
	            new Opcode( 0xBE, CP, 7, "CP (HL)"),
	            new Opcode( 0xBF, CP, 4, "CP %r0"),
	            new Opcode( 0xC0, RET_CC, 5, "RET %C"),
	            new Opcode( 0xC1, POP, 10, "POP %P"),
	            new Opcode( 0xC2, JP_CC, 10, "JP %C, %N"),
	            new Opcode( 0xC3, JP, 10, "JP %N"),
	            new Opcode( 0xC4, CALL_CC, 10, "CALL %C, %N"),
	            new Opcode( 0xC5, PUSH, 11, "PUSH %P"),
	            new Opcode( 0xC6, ADD, 7, "ADD %n"),
	            new Opcode( 0xC7, RST, 11, "RST %t"),
	            new Opcode( 0xC8, RET_CC, 5, "RET %C"),
	            new Opcode( 0xC9, RET, 10, "RET"),
	            new Opcode( 0xCA, JP_CC, 10, "JP %C, %N"),
	            new Opcode( 0xCB, ILLEGAL, 4, "ILLEGAL"),
	            new Opcode( 0xCC, CALL_CC, 10, "CALL %C, %N"),
	            new Opcode( 0xCD, CALL, 17, "CALL %N"),
	            new Opcode( 0xCE, ADC, 7, "ADC %n"),
	            new Opcode( 0xCF, RST, 11, "RST %t"),
	            new Opcode( 0xD0, RET_CC, 5, "RET %C"),
	            new Opcode( 0xD1, POP, 10, "POP %P"),
	            new Opcode( 0xD2, JP_CC, 10, "JP %C, %N"),
	            new Opcode( 0xD3, ILLEGAL, 4, "ILLEGAL"),
	            new Opcode( 0xD4, CALL_CC, 10, "CALL %C, %N"),
	            new Opcode( 0xD5, PUSH, 11, "PUSH %P"),
	            new Opcode( 0xD6, SUB, 7, "SUB %n"),
	            new Opcode( 0xD7, RST, 11, "RST %t"),
	            new Opcode( 0xD8, RET_CC, 5, "RET %C"),
	            new Opcode( 0xD9, RETI, 14, "RETI"),
	            new Opcode( 0xDA, JP_CC, 10, "JP %C, %N"),
	            new Opcode( 0xDB, ILLEGAL, 4, "ILLEGAL"),
	            new Opcode( 0xDC, CALL_CC, 10, "CALL %C, %N"),
	            new Opcode( 0xDD, ILLEGAL, 4, "ILLEGAL"),
	            new Opcode( 0xDE, SBC, 7, "SBC %n"),
	            new Opcode( 0xDF, RST, 11, "RST %t"),
	            new Opcode( 0xE0, LD_mFFN8_A, 10, "LD (FF00h+%n), A"),
	            new Opcode( 0xE1, POP, 10, "POP %P"),
	            new Opcode( 0xE2, LD_mFFC_A, 7, "LD (FF00h+C), A"),
	            new Opcode( 0xE3, ILLEGAL, 4, "ILLEGAL"),
	            new Opcode( 0xE4, ILLEGAL, 4, "ILLEGAL"),
	            new Opcode( 0xE5, PUSH, 11, "PUSH %P"),
	            new Opcode( 0xE6, AND, 7, "AND %n"),
	            new Opcode( 0xE7, RST, 11, "RST %t"),
	            new Opcode( 0xE8, ADD_SP_N8, 11, "ADD SP, %o"),
	            new Opcode( 0xE9, LD_PC_HL, 6, "LD PC, HL"),
	            new Opcode( 0xEA, LD_mN16_A, 13, "LD (%N), A"),
	            new Opcode( 0xEB, ILLEGAL, 4, "ILLEGAL"),
	            new Opcode( 0xEC, ILLEGAL, 4, "ILLEGAL"),
	            new Opcode( 0xED, ILLEGAL, 4, "ILLEGAL"),
	            new Opcode( 0xEE, XOR, 7, "XOR %n"),
	            new Opcode( 0xEF, RST, 11, "RST %t"),
	            new Opcode( 0xF0, LD_A_mFFN8, 10, "LD A, (FF00h+%n)"),
	            new Opcode( 0xF1, POP, 10, "POP %P"),
	            new Opcode( 0xF2, LD_A_mFFC, 7, "LD A, (FF00h+C)"),
	            new Opcode( 0xF3, DI, 4, "DI"),
	            new Opcode( 0xF4, ILLEGAL, 4, "ILLEGAL"),
	            new Opcode( 0xF5, PUSH, 11, "PUSH %P"),
	            new Opcode( 0xF6, OR, 7, "OR %n"),
	            new Opcode( 0xF7, RST, 11, "RST %t"),
	            new Opcode( 0xF8, LD_HL_SPN8, 15, "LD HL, SP+%o"),
	            new Opcode( 0xF9, LD_SP_HL, 6, "LD SP, HL"),
	            new Opcode( 0xFA, LD_A_mN16, 13, "LD A, (%N)"),
	            new Opcode( 0xFB, EI, 4, "EI"),
	            new Opcode( 0xFC, ILLEGAL, 4, "ILLEGAL"),
	            new Opcode( 0xFD, ILLEGAL, 4, "ILLEGAL"),
	            new Opcode( 0xFE, CP, 7, "CP %n"),
	            new Opcode( 0xFF, RST, 11, "RST %t")
            };

            /// <summary>
            /// Instructions after the 0xCB prefix, indexed by the second byte. Values are 0xCB00 |
            /// byte, so Size and ToString count two opcode bytes, while handlers still decode the
            /// low 8 bits. Entries whose low three bits are 6 act on the byte at HL.
            /// </summary>
            public static readonly Opcode[] TableCB = new Opcode[]
            {
                new Opcode( 0xCB00, RLC, 8, "RLC %r0"),
	            new Opcode( 0xCB01, RLC, 8, "RLC %r0"),
	            new Opcode( 0xCB02, RLC, 8, "RLC %r0"),
	            new Opcode( 0xCB03, RLC, 8, "RLC %r0"),
	            new Opcode( 0xCB04, RLC, 8, "RLC %r0"),
	            new Opcode( 0xCB05, RLC, 8, "RLC %r0"),
	            new Opcode( 0xCB06, RLC, 15, "RLC (HL)"),
	            new Opcode( 0xCB07, RLC, 8, "RLC %r0"),
	            new Opcode( 0xCB08, RRC, 8, "RRC %r0"),
	            new Opcode( 0xCB09, RRC, 8, "RRC %r0"),
	            new Opcode( 0xCB0A, RRC, 8, "RRC %r0"),
	            new Opcode( 0xCB0B, RRC, 8, "RRC %r0"),
	            new Opcode( 0xCB0C, RRC, 8, "RRC %r0"),
	            new Opcode( 0xCB0D, RRC, 8, "RRC %r0"),
	            new Opcode( 0xCB0E, RRC, 15, "RRC (HL)"),
	            new Opcode( 0xCB0F, RRC, 8, "RRC %r0"),
	            new Opcode( 0xCB10, RL, 8, "RL %r0"),
	            new Opcode( 0xCB11, RL, 8, "RL %r0"),
	            new Opcode( 0xCB12, RL, 8, "RL %r0"),
	            new Opcode( 0xCB13, RL, 8, "RL %r0"),
	            new Opcode( 0xCB14, RL, 8, "RL %r0"),
	            new Opcode( 0xCB15, RL, 8, "RL %r0"),
	            new Opcode( 0xCB16, RL, 15, "RL (HL)"),
	            new Opcode( 0xCB17, RL, 8, "RL %r0"),
	            new Opcode( 0xCB18, RR, 8, "RR %r0"),
	            new Opcode( 0xCB19, RR, 8, "RR %r0"),
	            new Opcode( 0xCB1A, RR, 8, "RR %r0"),
	            new Opcode( 0xCB1B, RR, 8, "RR %r0"),
	            new Opcode( 0xCB1C, RR, 8, "RR %r0"),
	            new Opcode( 0xCB1D, RR, 8, "RR %r0"),
	            new Opcode( 0xCB1E, RR, 15, "RR (HL)"),
	            new Opcode( 0xCB1F, RR, 8, "RR %r0"),
	            new Opcode( 0xCB20, SLA, 8, "SLA %r0"),
	            new Opcode( 0xCB21, SLA, 8, "SLA %r0"),
	            new Opcode( 0xCB22, SLA, 8, "SLA %r0"),
	            new Opcode( 0xCB23, SLA, 8, "SLA %r0"),
	            new Opcode( 0xCB24, SLA, 8, "SLA %r0"),
	            new Opcode( 0xCB25, SLA, 8, "SLA %r0"),
	            new Opcode( 0xCB26, SLA, 15, "SLA (HL)"),
	            new Opcode( 0xCB27, SLA, 8, "SLA %r0"),
	            new Opcode( 0xCB28, SRA, 8, "SRA %r0"),
	            new Opcode( 0xCB29, SRA, 8, "SRA %r0"),
	            new Opcode( 0xCB2A, SRA, 8, "SRA %r0"),
	            new Opcode( 0xCB2B, SRA, 8, "SRA %r0"),
	            new Opcode( 0xCB2C, SRA, 8, "SRA %r0"),
	            new Opcode( 0xCB2D, SRA, 8, "SRA %r0"),
	            new Opcode( 0xCB2E, SRA, 15, "SRA (HL)"),
	            new Opcode( 0xCB2F, SRA, 8, "SRA %r0"),
	            new Opcode( 0xCB30, SWAP, 8, "SWAP %r0"),
	            new Opcode( 0xCB31, SWAP, 8, "SWAP %r0"),
	            new Opcode( 0xCB32, SWAP, 8, "SWAP %r0"),
	            new Opcode( 0xCB33, SWAP, 8, "SWAP %r0"),
	            new Opcode( 0xCB34, SWAP, 8, "SWAP %r0"),
	            new Opcode( 0xCB35, SWAP, 8, "SWAP %r0"),
	            new Opcode( 0xCB36, SWAP, 15, "SWAP (HL)"),
	            new Opcode( 0xCB37, SWAP, 8, "SWAP %r0"),
	            new Opcode( 0xCB38, SRL, 8, "SRL %r0"),
	            new Opcode( 0xCB39, SRL, 8, "SRL %r0"),
	            new Opcode( 0xCB3A, SRL, 8, "SRL %r0"),
	            new Opcode( 0xCB3B, SRL, 8, "SRL %r0"),
	            new Opcode( 0xCB3C, SRL, 8, "SRL %r0"),
	            new Opcode( 0xCB3D, SRL, 8, "SRL %r0"),
	            new Opcode( 0xCB3E, SRL, 15, "SRL (HL)"),
	            new Opcode( 0xCB3F, SRL, 8, "SRL %r0"),
	            new Opcode( 0xCB40, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB41, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB42, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB43, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB44, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB45, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB46, BIT, 12, "BIT %b, (HL)"),
	            new Opcode( 0xCB47, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB48, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB49, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB4A, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB4B, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB4C, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB4D, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB4E, BIT, 12, "BIT %b, (HL)"),
	            new Opcode( 0xCB4F, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB50, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB51, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB52, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB53, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB54, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB55, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB56, BIT, 12, "BIT %b, (HL)"),
	            new Opcode( 0xCB57, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB58, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB59, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB5A, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB5B, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB5C, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB5D, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB5E, BIT, 12, "BIT %b, (HL)"),
	            new Opcode( 0xCB5F, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB60, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB61, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB62, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB63, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB64, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB65, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB66, BIT, 12, "BIT %b, (HL)"),
	            new Opcode( 0xCB67, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB68, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB69, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB6A, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB6B, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB6C, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB6D, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB6E, BIT, 12, "BIT %b, (HL)"),
	            new Opcode( 0xCB6F, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB70, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB71, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB72, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB73, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB74, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB75, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB76, BIT, 12, "BIT %b, (HL)"),
	            new Opcode( 0xCB77, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB78, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB79, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB7A, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB7B, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB7C, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB7D, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB7E, BIT, 12, "BIT %b, (HL)"),
	            new Opcode( 0xCB7F, BIT, 8, "BIT %b, %r0"),
	            new Opcode( 0xCB80, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB81, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB82, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB83, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB84, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB85, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB86, RES, 15, "RES %b, (HL)"),
	            new Opcode( 0xCB87, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB88, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB89, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB8A, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB8B, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB8C, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB8D, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB8E, RES, 15, "RES %b, (HL)"),
	            new Opcode( 0xCB8F, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB90, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB91, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB92, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB93, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB94, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB95, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB96, RES, 15, "RES %b, (HL)"),
	            new Opcode( 0xCB97, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB98, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB99, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB9A, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB9B, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB9C, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB9D, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCB9E, RES, 15, "RES %b, (HL)"),
	            new Opcode( 0xCB9F, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBA0, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBA1, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBA2, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBA3, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBA4, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBA5, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBA6, RES, 15, "RES %b, (HL)"),
	            new Opcode( 0xCBA7, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBA8, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBA9, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBAA, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBAB, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBAC, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBAD, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBAE, RES, 15, "RES %b, (HL)"),
	            new Opcode( 0xCBAF, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBB0, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBB1, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBB2, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBB3, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBB4, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBB5, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBB6, RES, 15, "RES %b, (HL)"),
	            new Opcode( 0xCBB7, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBB8, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBB9, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBBA, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBBB, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBBC, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBBD, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBBE, RES, 15, "RES %b, (HL)"),
	            new Opcode( 0xCBBF, RES, 8, "RES %b, %r0"),
	            new Opcode( 0xCBC0, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBC1, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBC2, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBC3, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBC4, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBC5, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBC6, SET, 15, "SET %b, (HL)"),
	            new Opcode( 0xCBC7, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBC8, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBC9, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBCA, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBCB, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBCC, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBCD, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBCE, SET, 15, "SET %b, (HL)"),
	            new Opcode( 0xCBCF, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBD0, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBD1, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBD2, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBD3, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBD4, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBD5, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBD6, SET, 15, "SET %b, (HL)"),
	            new Opcode( 0xCBD7, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBD8, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBD9, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBDA, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBDB, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBDC, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBDD, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBDE, SET, 15, "SET %b, (HL)"),
	            new Opcode( 0xCBDF, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBE0, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBE1, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBE2, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBE3, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBE4, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBE5, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBE6, SET, 15, "SET %b, (HL)"),
	            new Opcode( 0xCBE7, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBE8, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBE9, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBEA, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBEB, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBEC, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBED, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBEE, SET, 15, "SET %b, (HL)"),
	            new Opcode( 0xCBEF, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBF0, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBF1, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBF2, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBF3, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBF4, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBF5, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBF6, SET, 15, "SET %b, (HL)"),
	            new Opcode( 0xCBF7, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBF8, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBF9, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBFA, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBFB, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBFC, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBFD, SET, 8, "SET %b, %r0"),
	            new Opcode( 0xCBFE, SET, 15, "SET %b, (HL)"),
	            new Opcode( 0xCBFF, SET, 8, "SET %b, %r0")
            };

            /// <summary>
            /// Opcode number as encoded; handlers pull register indices, bit numbers and conditions
            /// from its bit fields.
            /// </summary>
            public readonly int Value = 0;
            public readonly Delegate Function = null;
            /// <summary>
            /// Base cost that Run deducts on every execution, whether or not a conditional branch
            /// is taken.
            /// </summary>
            public readonly int Cycles = 0;
            /// <summary>
            /// Template whose %-placeholders ToString fills in and whose operand placeholders set
            /// AddressMode.
            /// </summary>
            private readonly string Mnemonic = "";
            /// <summary>
            /// Instruction length in bytes. CALL 0xCD has %N, giving 1 + 0 + 0 + 2 = 3. 0xCB46
            /// gives 1 + 1 = 2, and JR 0x18 with %e gives 2.
            /// </summary>
            public int Size
            {
                get
                {
                    return 1 + (Value >= 0x100 ? 1 : 0) + ((AddressMode & AddressModes.Immediate) != 0 ? 1 : 0) + ((AddressMode & AddressModes.ImmediateExtended) != 0 ? 2 : 0);
                }
            }

            private readonly AddressModes AddressMode = AddressModes.None;

            /// <summary>
            /// Derives AddressMode from the template: %n, %e and %o each mean one operand byte, and
            /// %N means two. Contains is case-sensitive here, so %n and %N stay distinct; a
            /// template with none of them stays None.
            /// </summary>
            private Opcode(int Value, Delegate Function, int Cycles, string Mnemonic)
            {
                this.Value = Value;
                this.Function = Function;
                this.Cycles = Cycles;
                this.Mnemonic = Mnemonic;

                if (Mnemonic.Contains("%n") || Mnemonic.Contains("%e") || Mnemonic.Contains("%o"))
                {
                    this.AddressMode = AddressModes.Immediate;
                }
                else if (Mnemonic.Contains("%N"))
                {
                    this.AddressMode = AddressModes.ImmediateExtended;
                }
            }

            /// <summary>
            /// Builds a disassembly line for the instruction at Address, skipping one or two opcode
            /// bytes to reach the operands. Every Replace argument is evaluated before its call, so
            /// operand bytes are read even when the template has no placeholder for them. Example:
            /// JR 0x18 at 0x0150 with operand 0xFE reads -2 and shows 0x0151 + 1 - 2 = 0150h.
            /// </summary>
            public string ToString(Processor Processor, int Address)
            {
                Address += (this.Value >= 0x100 ? 2 : 1);
                var StringBuilder = new StringBuilder(this.Mnemonic);
                StringBuilder.Replace("%n", string.Format("{0:X2}h", Processor.Memory.ReadU8(Address)));
                StringBuilder.Replace("%o", string.Format("{0:X2}h", Processor.Memory.ReadU8(Address)));
                StringBuilder.Replace("%e", string.Format("{0:X4}h", Address + 1 + Processor.Memory.ReadS8(Address)));
                // %b is bits 3-5, the bit number of BIT, RES and SET; 0xCB7C gives (0xCB7C >> 3) &
                // 7 = 7.
                StringBuilder.Replace("%b", (this.Value >> 3 & 7).ToString());
                // %t is the RST target, kept in bits 3-5 in place: 0xEF & 56 = 0x28.
                StringBuilder.Replace("%t", string.Format("{0:X2}h", this.Value & 56));
                // %r0 names the low-three-bit register and %r3 the bits 3-5 register. Both use the
                // B, C, D, E, H, L, (HL), A order that GetRegisterValue follows, so 0x41 shows LD
                // B, C.
                StringBuilder.Replace("%r0", Processor.RegisterNameArray[this.Value & 7]);
                StringBuilder.Replace("%r3", Processor.RegisterNameArray[this.Value >> 3 & 7]);
                StringBuilder.Replace("%N", string.Format("{0:X4}h", Processor.Memory.ReadU16(Address)));
                // %R picks BC, DE, HL or SP from bits 4-5. %P is the PUSH and POP form, where 3
                // selects AF at index 4 instead of SP.
                StringBuilder.Replace("%R", Processor.RegisterPairNameArray[this.Value >> 4 & 3]);
                StringBuilder.Replace("%P", Processor.RegisterPairNameArray[(this.Value >> 4 & 3) != 3 ? (this.Value >> 4 & 3) : 4]);
                // Condition from bits 3-4, the same decoding the branch handlers use.
                StringBuilder.Replace("%C", ((Conditions)(this.Value >> 3 & 3)).ToString());

                return StringBuilder.ToString();
            }

            // Rotate and Shift

            public static int RL(Processor Processor, Opcode Opcode)
            {
                // Rotates the register through carry: old bit 7 goes to carry and the old carry
                // goes into bit 0. Example: 0x80 with carry clear gives 0x00 with carry and zero
                // set. The index is the low three bits, so index 6 rotates the byte at HL.
                var Index = (Opcode.Value & 7);
                var Value = Processor.GetRegisterValue(Index);
                var Bit = Value & 0x80;
                Value = (byte)(Value << 1 | (Processor.CarryFlag ? 1 : 0));
                // ClearFlags must come after the carry-in is read on the line above, since it
                // wipes the carry.
                Processor.ClearFlags();
                Processor.CarryFlag = Bit != 0;
                Processor.ZeroFlag = Value == 0;
                Processor.SetRegisterValue(Index, Value);
                return 0;
            }

            /// <summary>
            /// Accumulator-only form of RL with the same bit flow, but it clears N and H and leaves
            /// Z as it was. 0x95 with carry set gives 0x2B with carry set.
            /// </summary>
            public static int RLA(Processor Processor, Opcode Opcode)
            {
                var Bit = Processor.A & 0x80;
                Processor.A = (byte)(Processor.A << 1 | (Processor.CarryFlag ? 1 : 0));
                Processor.NegativeFlag = false;
                Processor.HalfCarryFlag = false;
                Processor.CarryFlag = Bit != 0;
                return 0;
            }

            /// <summary>
            /// Rotates left without the carry: bit 7 wraps into bit 0, and carry is then read back
            /// from bit 0 of the result. 0x85 becomes 0x0B with carry set.
            /// </summary>
            public static int RLC(Processor Processor, Opcode Opcode)
            {
                var Index = (Opcode.Value & 7);
                var Value = Processor.GetRegisterValue(Index);
                Value = (byte)(Value << 1 | Value >> 7);
                Processor.ClearFlags();
                Processor.CarryFlag = (Value & 1) != 0;
                Processor.ZeroFlag = Value == 0;
                Processor.SetRegisterValue(Index, Value);
                return 0;

            }

            /// <summary>
            /// Same rotation as RLC but on A only; Z is not touched.
            /// </summary>
            public static int RLCA(Processor Processor, Opcode Opcode)
            {
                Processor.A = (byte)(Processor.A << 1 | Processor.A >> 7);
                Processor.NegativeFlag = false;
                Processor.HalfCarryFlag = false;
                Processor.CarryFlag = (Processor.A & 1) != 0;
                return 0;
            }

            /// <summary>
            /// Rotates right through carry: old bit 0 goes to carry and the old carry becomes bit
            /// 7. 0x01 with carry clear gives 0x00 with carry and zero set.
            /// </summary>
            public static int RR(Processor Processor, Opcode Opcode)
            {
                var Index = (Opcode.Value & 7);
                var Value = Processor.GetRegisterValue(Index);
                var Bit = Value & 0x01;
                Value = (byte)(Value >> 1 | (Processor.CarryFlag ? 0x80 : 0));
                Processor.ClearFlags();
                Processor.CarryFlag = Bit != 0;
                Processor.ZeroFlag = Value == 0;
                Processor.SetRegisterValue(Index, Value);
                return 0;
            }

            /// <summary>
            /// A-only form of RR; Z keeps its previous value.
            /// </summary>
            public static int RRA(Processor Processor, Opcode Opcode)
            {
                var Bit = Processor.A & 0x01;
                Processor.A = (byte)(Processor.A >> 1 | (Processor.CarryFlag ? 0x80 : 0));
                Processor.NegativeFlag = false;
                Processor.HalfCarryFlag = false;
                Processor.CarryFlag = Bit != 0;
                return 0;

            }

            /// <summary>
            /// Bit 0 wraps into bit 7, and the byte cast drops the bits shifted above bit 7. Carry
            /// is read from bit 7 of the result, so 0x01 becomes 0x80 with carry set.
            /// </summary>
            public static int RRC(Processor Processor, Opcode Opcode)
            {
                var Index = (Opcode.Value & 7);
                var Value = Processor.GetRegisterValue(Index);
                Value = (byte)(Value >> 1 | Value << 7);
                Processor.ClearFlags();
                Processor.CarryFlag = (Value & 0x80) != 0;
                Processor.ZeroFlag = Value == 0;
                Processor.SetRegisterValue(Index, Value);
                return 0;

            }

            /// <summary>
            /// A-only RRC; Z is not changed.
            /// </summary>
            public static int RRCA(Processor Processor, Opcode Opcode)
            {
                Processor.A = (byte)(Processor.A >> 1 | Processor.A << 7);
                Processor.NegativeFlag = false;
                Processor.HalfCarryFlag = false;
                Processor.CarryFlag = (Processor.A & 0x80) != 0;
                return 0;
            }

            /// <summary>
            /// Shifts left with 0 entering bit 0; carry comes from bit 7 before the shift. The
            /// compound &lt;&lt;= stores back into a byte, so 0x80 becomes 0x00 with carry and zero
            /// set.
            /// </summary>
            public static int SLA(Processor Processor, Opcode Opcode)
            {
                var Index = (Opcode.Value & 7);
                var Value = Processor.GetRegisterValue(Index);
                Processor.ClearFlags();
                Processor.CarryFlag = ((Value & 0x80) != 0);
                Value <<= 1;
                Processor.ZeroFlag = Value == 0;
                Processor.SetRegisterValue(Index, Value);

                return 0;
            }

            /// <summary>
            /// Arithmetic right shift: bit 7 is kept and bit 0 goes to carry, so 0x81 becomes 0xC0
            /// with carry set.
            /// </summary>
            public static int SRA(Processor Processor, Opcode Opcode)
            {
                var Index = (Opcode.Value & 7);
                var Value = Processor.GetRegisterValue(Index);
                Processor.ClearFlags();
                Processor.CarryFlag = ((Value & 0x01) != 0);
                Value = (byte)(Value >> 1 | (Value & 0x80));
                Processor.ZeroFlag = Value == 0;
                Processor.SetRegisterValue(Index, Value);

                return 0;
            }

            /// <summary>
            /// Logical right shift: 0 enters bit 7 and bit 0 goes to carry, so 0x01 gives 0x00 with
            /// carry and zero set.
            /// </summary>
            public static int SRL(Processor Processor, Opcode Opcode)
            {
                var Index = (Opcode.Value & 7);
                var Value = Processor.GetRegisterValue(Index);
                Processor.ClearFlags();
                Processor.CarryFlag = ((Value & 0x01) != 0);
                Value >>= 1;
                Processor.ZeroFlag = Value == 0;
                Processor.SetRegisterValue(Index, Value);

                return 0;
            }

            /// <summary>
            /// Exchanges the nibbles, so 0xF1 becomes 0x1F. It clears every flag except Z, which is
            /// set only for 0x00.
            /// </summary>
            public static int SWAP(Processor Processor, Opcode Opcode)
            {
                var Index = (Opcode.Value & 7);
                var Value = Processor.GetRegisterValue(Index);
                Value = (byte)((Value & 0xF0) >> 4 | (Value & 0x0F) << 4);
                Processor.ClearFlags();
                Processor.ZeroFlag = Value == 0;
                Processor.SetRegisterValue(Index, Value);
                return 0;
            }

            // Arithmetic

            public static int ADC(Processor Processor, Opcode Opcode)
            {
                // The operand comes from the low three bits. For opcodes 0xC0 and up, UsePC makes
                // index 6 read the immediate at PC and advance it (0xCE & 7 = 6), while 0x8E reads
                // the byte at HL. Every ALU handler below decodes its operand this way.
                var Value = Processor.GetRegisterValue(Opcode.Value & 7, Opcode.Value >= 0xC0);
                // The sum is formed in 16 bits, so a carry out of bit 7 lands in UpperByte. A 0xFF
                // + 0x00 + carry 1 = 0x100, which leaves A 0x00 with C and Z set.
                Temp.Value = (ushort)(Processor.A + Value + (Processor.CarryFlag ? 1 : 0));
                Processor.NegativeFlag = false;
                Processor.CarryFlag = Temp.UpperByte != 0;
                // XOR of both inputs and the result exposes the carries into each bit, and bit 4
                // set means a carry out of bit 3. For 0x0F + 0x01: 0x0F ^ 0x01 ^ 0x10 = 0x1E, bit
                // 4 is set, so H is set.
                Processor.HalfCarryFlag = ((Processor.A ^ Value ^ Temp.LowerByte) & 0x10) != 0;
                Processor.ZeroFlag = Temp.LowerByte == 0;
                // A is written last because the flag lines above still need the old A.
                Processor.A = Temp.LowerByte;

                return 0;
            }

            public static int ADD(Processor Processor, Opcode Opcode)
            {
                var Value = Processor.GetRegisterValue(Opcode.Value & 7, Opcode.Value >= 0xC0);
                // Same as ADC without the carry-in: A 0xF0 + 0x20 = 0x110 sets carry and leaves
                // 0x10 in A.
                Temp.Value = (ushort)(Processor.A + Value);
                Processor.NegativeFlag = false;
                Processor.CarryFlag = Temp.UpperByte != 0;
                Processor.HalfCarryFlag = ((Processor.A ^ Value ^ Temp.LowerByte) & 0x10) != 0;
                Processor.ZeroFlag = Temp.LowerByte == 0;
                Processor.A = Temp.LowerByte;

                return 0;
            }

            public static int AND(Processor Processor, Opcode Opcode)
            {
                // A is updated first. ClearFlags then clears Z, N, H and C, H is set, and Z
                // reflects the result.
                Processor.A &= Processor.GetRegisterValue(Opcode.Value & 7, Opcode.Value >= 0xC0);
                Processor.ClearFlags();
                Processor.HalfCarryFlag = true;
                Processor.ZeroFlag = Processor.A == 0;
                return 0;
            }

            public static int CP(Processor Processor, Opcode Opcode)
            {
                // Computes the same flags as SUB but never stores A, so only the comparison result
                // survives.
                var Value = Processor.GetRegisterValue(Opcode.Value & 7, Opcode.Value >= 0xC0);
                // A negative difference wraps when cast to ushort, so a borrow shows in UpperByte.
                // 0x10 - 0x20 = 0xFFF0 sets C and leaves a low byte of 0xF0.
                Temp.Value = (ushort)(Processor.A - Value);
                Processor.NegativeFlag = true;
                Processor.CarryFlag = Temp.UpperByte != 0;
                Processor.HalfCarryFlag = ((Processor.A ^ Value ^ Temp.LowerByte) & 0x10) != 0;
                Processor.ZeroFlag = Temp.LowerByte == 0;
                return 0;
            }

            public static int DEC8(Processor Processor, Opcode Opcode)
            {
                // The register index is bits 3-5: 0x05 gives B, and 0x35 gives 6, the byte at HL.
                // Carry is not changed.
                var Index = (Opcode.Value >> 3 & 7);
                var Value = (byte)(Processor.GetRegisterValue(Index) - 1);
                Processor.NegativeFlag = true;
                // A borrow from bit 4 leaves a low nibble of 0xF in the result, so 0x10 - 1 = 0x0F
                // sets H.
                Processor.HalfCarryFlag = (Value & 0xF) == 0xF;
                Processor.ZeroFlag = Value == 0;
                Processor.SetRegisterValue(Index, Value);
                return 0;
            }

            public static int INC8(Processor Processor, Opcode Opcode)
            {
                // Same bits 3-5 decoding as DEC8, and carry is kept. H is set when the low nibble
                // wraps to 0, as in 0x0F + 1 = 0x10.
                var Index = (Opcode.Value >> 3 & 7);
                var Value = (byte)(Processor.GetRegisterValue(Index) + 1);
                Processor.NegativeFlag = false;
                Processor.HalfCarryFlag = (Value & 0xF) == 0;
                Processor.ZeroFlag = Value == 0;
                Processor.SetRegisterValue(Index, Value);
                return 0;
            }

            public static int OR(Processor Processor, Opcode Opcode)
            {
                // N, H and C end cleared; only Z can be set.
                Processor.A |= Processor.GetRegisterValue(Opcode.Value & 7, Opcode.Value >= 0xC0);
                Processor.ClearFlags();
                Processor.ZeroFlag = Processor.A == 0;
                return 0;
            }

            public static int SBC(Processor Processor, Opcode Opcode)
            {
                var Value = Processor.GetRegisterValue(Opcode.Value & 7, Opcode.Value >= 0xC0);
                // The borrow-in is subtracted too: A 0x00 - 0x00 - 1 gives 0xFFFF, so C is set and
                // A becomes 0xFF.
                Temp.Value = (ushort)(Processor.A - Value - (Processor.CarryFlag ? 1 : 0));
                Processor.NegativeFlag = true;
                Processor.CarryFlag = Temp.UpperByte != 0;
                Processor.HalfCarryFlag = ((Processor.A ^ Value ^ Temp.LowerByte) & 0x10) != 0;
                Processor.ZeroFlag = Temp.LowerByte == 0;
                Processor.A = Temp.LowerByte;

                return 0;
            }


            public static int SUB(Processor Processor, Opcode Opcode)
            {
                var Value = Processor.GetRegisterValue(Opcode.Value & 7, Opcode.Value >= 0xC0);
                // Same wrap-to-ushort borrow rule as CP, but the low byte is stored into A.
                Temp.Value = (ushort)(Processor.A - Value);
                Processor.NegativeFlag = true;
                Processor.CarryFlag = Temp.UpperByte != 0;
                Processor.HalfCarryFlag = ((Processor.A ^ Value ^ Temp.LowerByte) & 0x10) != 0;
                Processor.ZeroFlag = Temp.LowerByte == 0;
                Processor.A = Temp.LowerByte;

                return 0;
            }

            public static int XOR(Processor Processor, Opcode Opcode)
            {
                // XOR of A with itself (0xAF) clears A and leaves only Z set.
                Processor.A ^= Processor.GetRegisterValue(Opcode.Value & 7, Opcode.Value >= 0xC0);
                Processor.ClearFlags();
                Processor.ZeroFlag = Processor.A == 0;
                return 0;
            }

            // Load

            public static int LD_A_mFFC(Processor Processor, Opcode Opcode)
            {
                // Reads from the 0xFF00 page with C as the offset, so C 0x44 gives address 0xFF44.
                Processor.A = Processor.Memory.ReadU8(0xFF00 | Processor.C);
                return 0;
            }

            public static int LD_A_mFFN8(Processor Processor, Opcode Opcode)
            {
                // The operand byte is read with PC++, so PC ends past the two-byte instruction;
                // operand 0x80 gives address 0xFF80.
                Processor.A = Processor.Memory.ReadU8(0xFF00 | Processor.Memory.ReadU8(Processor.PC++));
                return 0;
            }

            public static int LD_A_mN16(Processor Processor, Opcode Opcode)
            {
                // Reads the 16-bit address at PC before moving PC past it; the two steps must stay
                // in this order.
                Processor.A = Processor.Memory.ReadU8(Processor.Memory.ReadU16(Processor.PC));
                Processor.PC += 2;
                return 0;
            }

            public static int LD_A_mR16(Processor Processor, Opcode Opcode)
            {
                // Bit 4 picks BC (0x0A) or DE (0x1A); only indices 0 and 1 are reachable here.
                Processor.A = Processor.Memory.ReadU8(Processor.RegisterPairArray[Opcode.Value >> 4 & 1].Value);
                return 0;
            }

            public static int LD_mFFC_A(Processor Processor, Opcode Opcode)
            {
                // Writes A to 0xFF00 | C. PC does not move because the instruction has no operand.
                Processor.Memory.WriteU8(0xFF00 | Processor.C, Processor.A);
                return 0;
            }

            public static int LD_mFFN8_A(Processor Processor, Opcode Opcode)
            {
                // Same address rule as the read form; the single operand read advances PC once.
                Processor.Memory.WriteU8(0xFF00 | Processor.Memory.ReadU8(Processor.PC++), Processor.A);
                return 0;
            }

            public static int LD_mHL_N8(Processor Processor, Opcode Opcode)
            {
                // Reads the immediate byte and writes it at HL; HL itself is unchanged.
                Processor.Memory.WriteU8(Processor.HL, Processor.Memory.ReadU8(Processor.PC++));
                return 0;
            }

            public static int LD_mHL_R8(Processor Processor, Opcode Opcode)
            {
                // The source register is the low three bits. Index 6 never reaches here, since
                // 0x76 is HALT.
                Processor.Memory.WriteU8(Processor.HL, Processor.GetRegisterValue(Opcode.Value & 7));
                return 0;
            }

            public static int LD_mN16_A(Processor Processor, Opcode Opcode)
            {
                // Same address-then-advance order as LD A,(nn), but storing A.
                Processor.Memory.WriteU8(Processor.Memory.ReadU16(Processor.PC), Processor.A);
                Processor.PC += 2;
                return 0;
            }

            public static int LD_mR16_A(Processor Processor, Opcode Opcode)
            {
                // Pair chosen by bit 4 as in LD_A_mR16: 0x02 stores through BC and 0x12 through
                // DE.
                Processor.Memory.WriteU8(Processor.RegisterPairArray[Opcode.Value >> 4 & 1].Value, Processor.A);
                return 0;
            }

            public static int LD_R8_mHL(Processor Processor, Opcode Opcode)
            {
                // Destination from bits 3-5, so 0x7E gives 7 and loads A from the byte at HL.
                Processor.SetRegisterValue(Opcode.Value >> 3 & 7, Processor.Memory.ReadU8(Processor.HL));
                return 0;
            }

            public static int LD_R8_N8(Processor Processor, Opcode Opcode)
            {
                // Destination from bits 3-5. 0x36 maps to LD_mHL_N8 instead, so index 6 is not
                // used here.
                Processor.SetRegisterValue(Opcode.Value >> 3 & 7, Processor.Memory.ReadU8(Processor.PC++));
                return 0;
            }

            public static int LD_R8_R8(Processor Processor, Opcode Opcode)
            {
                // Copies the low-three-bit register into the bits 3-5 register. 0x78 copies B into
                // A, while 0x40 and 0x49 copy a register onto itself.
                Processor.SetRegisterValue(Opcode.Value >> 3 & 7, Processor.GetRegisterValue(Opcode.Value & 7));
                return 0;
            }

            public static int LDD_A_mHL(Processor Processor, Opcode Opcode)
            {
                // HL-- on the property reads the old HL for the address, then writes HL - 1; HL
                // 0x0000 wraps to 0xFFFF.
                Processor.A = Processor.Memory.ReadU8(Processor.HL--);
                return 0;
            }

            public static int LDD_mHL_A(Processor Processor, Opcode Opcode)
            {
                // Writes A at the old HL, then lowers HL by one.
                Processor.Memory.WriteU8(Processor.HL--, Processor.A);
                return 0;
            }

            public static int LDI_A_mHL(Processor Processor, Opcode Opcode)
            {
                // Reads at the old HL, then raises HL by one, wrapping 0xFFFF to 0x0000.
                Processor.A = Processor.Memory.ReadU8(Processor.HL++);
                return 0;
            }

            public static int LDI_mHL_A(Processor Processor, Opcode Opcode)
            {
                // Post-increment store, the write counterpart of LDI A,(HL).
                Processor.Memory.WriteU8(Processor.HL++, Processor.A);
                return 0;
            }

            // LD Extentions

            public static int ADD_HL_R16(Processor Processor, Opcode Opcode)
            {
                // Pair from bits 4-5: 0x09 BC, 0x19 DE, 0x29 HL (doubling HL), 0x39 SP. The local
                // Temp hides the static one and holds the 16-bit result.
                var Value = Processor.RegisterPairArray[Opcode.Value >> 4 & 3].Value;
                var Temp = (ushort)(Processor.HL + Value);
                Processor.NegativeFlag = false;
                // Bit 12 of the XOR reports a carry out of bit 11, so 0x0FFF + 0x0001 = 0x1000
                // sets H. Z is not touched.
                Processor.HalfCarryFlag = ((Processor.HL ^ Value ^ Temp) & 0x1000) != 0;
                // Addition binds tighter than &, so this tests bit 16 of the full int sum: 0xFFFF
                // + 0x0001 = 0x10000 sets C.
                Processor.CarryFlag = (Processor.HL + Value & 0x10000) != 0;
                Processor.HL = Temp;
                return 0;
            }

            public static int ADD_SP_N8(Processor Processor, Opcode Opcode)
            {
                // The operand is a signed byte, so the add can move SP either way; PC++ steps past
                // it.
                var Value = Processor.Memory.ReadS8(Processor.PC++);
                var Temp = (ushort)(Processor.SP + Value);
                // ClearFlags leaves Z and N cleared; only C and H are computed below, both from
                // the low byte.
                Processor.ClearFlags();

                // Carry means the low byte of SP plus the offset's byte overflows 0xFF. For an
                // offset of -k that byte is 0x100 - k, which carries exactly when the low byte is
                // at least k. SP 0xFFF8 with -1 carries (0xF8 >= 1); with +8 it also carries (0xF8
                // + 8 = 0x100), and the result wraps to 0x0000.
                if (Value >= 0)
                {
                    Processor.CarryFlag = (Processor.SP & 0xFF) + Value > 0xFF;
                }
                else
                {
                    Processor.CarryFlag = (Processor.SP & 0xFF) >= -Value;
                }

                // Bit 4 of SP ^ offset ^ result is a carry out of bit 3. Sign-extending the offset
                // does not change its bit 4.
                Processor.HalfCarryFlag = ((Processor.SP ^ Value ^ Temp) & 0x10) != 0;
                Processor.SP = Temp;
                return 0;
            }

            public static int DEC16(Processor Processor, Opcode Opcode)
            {
                // ref binds to the array element itself; a plain var would copy the struct and
                // lose the decrement. No flags change, and 0x0000 wraps to 0xFFFF.
                ref var Register = ref Processor.RegisterPairArray[Opcode.Value >> 4 & 3];
                Register.Value--;
                return 0;
            }

            public static int INC16(Processor Processor, Opcode Opcode)
            {
                // Same in-place ref update as DEC16. 0x33 increments SP, and 0xFFFF wraps to
                // 0x0000.
                ref var Register = ref Processor.RegisterPairArray[Opcode.Value >> 4 & 3];
                Register.Value++;
                return 0;
            }

            public static int LD_HL_SPN8(Processor Processor, Opcode Opcode)
            {
                // Same offset read and flag rules as ADD_SP_N8, but the result goes to HL and SP
                // is left unchanged.
                var Value = Processor.Memory.ReadS8(Processor.PC++);
                var Temp = (ushort)(Processor.SP + Value);
                Processor.ClearFlags();

                if (Value >= 0)
                {
                    Processor.CarryFlag = (Processor.SP & 0xFF) + Value > 0xFF;
                }
                else
                {
                    Processor.CarryFlag = (Processor.SP & 0xFF) >= -Value;
                }

                Processor.HalfCarryFlag = ((Processor.SP ^ Value ^ Temp) & 0x10) != 0;
                Processor.HL = Temp;
                return 0;

            }

            public static int LD_mN16_SP(Processor Processor, Opcode Opcode)
            {
                // Stores both bytes of SP at the 16-bit address in the operand, then skips the
                // operand.
                Processor.Memory.WriteU16(Processor.Memory.ReadU16(Processor.PC), Processor.SP);
                Processor.PC += 2;
                return 0;

            }

            public static int LD_PC_HL(Processor Processor, Opcode Opcode)
            {
                // Jumps to the value in HL, not to a value read from memory at HL.
                Processor.PC = Processor.HL;

                return 0;
            }

            public static int LD_R16_N16(Processor Processor, Opcode Opcode)
            {
                // Pair from bits 4-5, so 0x31 loads SP; the operand is read before PC moves past
                // it.
                Processor.RegisterPairArray[Opcode.Value >> 4 & 3].Value = Processor.Memory.ReadU16(Processor.PC);
                Processor.PC += 2;

                return 0;
            }

            public static int LD_SP_HL(Processor Processor, Opcode Opcode)
            {
                // Copies HL into SP; no flags change.
                Processor.SP = Processor.HL;
                return 0;
            }

            public static int POP(Processor Processor, Opcode Opcode)
            {
                // Bits 4-5 give 0-3, and 3 is moved to index 4 so 0xF1 pops AF rather than SP.
                // 0xC1, 0xD1 and 0xE1 pop BC, DE and HL.
                var Index = (Opcode.Value >> 4 & 3);

                if (Index >= 3)
                {
                    Index++;
                }

                // Reads the 16-bit value at SP, then raises SP by two. POP AF loads all of F,
                // including its low nibble.
                Processor.RegisterPairArray[Index].Value = Processor.Memory.ReadU16(Processor.SP);
                Processor.SP += 2;
                return 0;
            }
            public static int PUSH(Processor Processor, Opcode Opcode)
            {
                // Same index remapping as POP, so 0xF5 pushes AF.
                var Index = (Opcode.Value >> 4 & 3);

                if (Index >= 3)
                {
                    Index++;
                }

                // SP is lowered first so the value sits at the new SP, the mirror of POP's
                // read-then-raise.
                Processor.SP -= 2;
                Processor.Memory.WriteU16(Processor.SP, Processor.RegisterPairArray[Index].Value);

                return 0;
            }

            // Control

            public static int BIT(Processor Processor, Opcode Opcode)
            {
                // Tests the bit given by bits 3-5 in the register given by the low bits, so 0xCB7C
                // tests bit 7 of H. Z is set when that bit is 0, and C is left as it was.
                Processor.NegativeFlag = false;
                Processor.HalfCarryFlag = true;
                Processor.ZeroFlag = (Processor.GetRegisterValue(Opcode.Value & 7) & (1 << (Opcode.Value >> 3 & 7))) == 0;

                return 0;
            }

            public static int RES(Processor Processor, Opcode Opcode)
            {
                // Clears one bit in place: 0xCB87 clears bit 0 of A. Index 6 reads and rewrites
                // the byte at HL, and flags are unchanged.
                var Index = (Opcode.Value & 7);
                var Value = Processor.GetRegisterValue(Index);
                // ~ yields a negative int, and the byte cast keeps only the mask's low eight bits,
                // e.g. 0xFE for bit 0.
                Value &= (byte)~(1 << (Opcode.Value >> 3 & 7));
                Processor.SetRegisterValue(Index, Value);

                return 0;
            }

            public static int SET(Processor Processor, Opcode Opcode)
            {
                // Sets the bit given by bits 3-5 in the low-bits register, so 0xCBFF sets bit 7 of
                // A. No flags change.
                var Index = (Opcode.Value & 7);
                var Value = Processor.GetRegisterValue(Index);
                Value |= (byte)(1 << (Opcode.Value >> 3 & 7));
                Processor.SetRegisterValue(Index, Value);

                return 0;
            }

            // Branching

            public static int CALL(Processor Processor, Opcode Opcode)
            {
                // PC points at the operand, so PC + 2 is the address after the instruction, and
                // that is pushed. The next line then reads the target from the still-unmoved PC.
                Processor.SP -= 2;
                Processor.Memory.WriteU16(Processor.SP, (ushort)(Processor.PC + 2));
                Processor.PC = Processor.Memory.ReadU16(Processor.PC);
                return 0;
            }

            public static int CALL_CC(Processor Processor, Opcode Opcode)
            {
                // The target is read and PC steps past it before the test. An untaken call
                // therefore already leaves PC on the next instruction, and a taken one pushes PC
                // as it is.
                ushort Address = Processor.Memory.ReadU16(Processor.PC);
                Processor.PC += 2;

                // Each case returns 0 when its condition fails; only a taken call falls through to
                // the push.
                switch ((Conditions)(Opcode.Value >> 3 & 3))
                {
                    case Conditions.NZ:
                        if (Processor.ZeroFlag)
                        {
                            return 0;
                        }
                        break;
                    case Conditions.Z:
                        if (!Processor.ZeroFlag)
                        {
                            return 0;
                        }
                        break;
                    case Conditions.NC:
                        if (Processor.CarryFlag)
                        {
                            return 0;
                        }
                        break;
                    case Conditions.C:
                        if (!Processor.CarryFlag)
                        {
                            return 0;
                        }
                        break;
                }
                Processor.SP -= 2;
                Processor.Memory.WriteU16(Processor.SP, Processor.PC);
                Processor.PC = Address;
                // Extra cycles for a taken call: base 10 + 7 = 17, the same as CALL.
                return 7;
            }

            public static int RET(Processor Processor, Opcode Opcode)
            {
                // Pops the return address: reads at SP, then SP += 2.
                Processor.PC = Processor.Memory.ReadU16(Processor.SP);
                Processor.SP += 2;
                return 0;
            }

            public static int RET_CC(Processor Processor, Opcode Opcode)
            {
                // Conditions are decoded from bits 3-4 as in CALL_CC; an untaken return costs only
                // the base 5.
                switch ((Conditions)(Opcode.Value >> 3 & 3))
                {
                    case Conditions.NZ:
                        if (Processor.ZeroFlag)
                        {
                            return 0;
                        }
                        break;
                    case Conditions.Z:
                        if (!Processor.ZeroFlag)
                        {
                            return 0;
                        }
                        break;
                    case Conditions.NC:
                        if (Processor.CarryFlag)
                        {
                            return 0;
                        }
                        break;
                    case Conditions.C:
                        if (!Processor.CarryFlag)
                        {
                            return 0;
                        }
                        break;
                }
                Processor.PC = Processor.Memory.ReadU16(Processor.SP);
                Processor.SP += 2;
                // A taken return costs 5 + 6 = 11.
                return 6;
            }

            public static int RETI(Processor Processor, Opcode Opcode)
            {
                Processor.PC = Processor.Memory.ReadU16(Processor.SP);
                Processor.SP += 2;
                // Sets IFF bit 0 directly, so Run can dispatch a pending interrupt in the same
                // step as RETI. EI instead goes through bit 0x20 and delays by one instruction.
                Processor.IFF |= 1;
                return 0;
            }

            public static int RST(Processor Processor, Opcode Opcode)
            {
                // PC already points past the one-byte opcode, so that address is pushed. The
                // target is bits 3-5 in place: 0xC7 goes to 0x0000 and 0xFF to 0x0038.
                Processor.SP -= 2;
                Processor.Memory.WriteU16(Processor.SP, Processor.PC);
                Processor.PC = (ushort)(Opcode.Value & 0x38);
                return 0;
            }

            // Miscellaneous

            public static int CCF(Processor Processor, Opcode Opcode)
            {
                // Inverts carry, clears N and H, and leaves Z.
                Processor.NegativeFlag = false;
                Processor.HalfCarryFlag = false;
                Processor.CarryFlag = !Processor.CarryFlag;
                return 0;
            }

            public static int CPL(Processor Processor, Opcode Opcode)
            {
                // XOR with 0xFF inverts every bit of A (0x35 becomes 0xCA); Z and C keep their
                // values.
                Processor.A ^= 0xFF;
                Processor.NegativeFlag = true;
                Processor.HalfCarryFlag = true;

                return 0;
            }

            public static int DAA(Processor Processor, Opcode Opcode)
            {
                // Packs A and three flags into the table index, so A 0x15 with H set and C, N
                // clear gives index 0x215.
                ushort Index = Processor.A;

                if (Processor.CarryFlag)
                {
                    Index |= 0x100;
                }

                if (Processor.HalfCarryFlag)
                {
                    Index |= 0x200;
                }

                if (Processor.NegativeFlag)
                {
                    Index |= 0x400;
                }

                // The entry replaces the whole of AF, so A and all of F, including its low nibble,
                // come from the table.
                Processor.AF = DAA_Table[Index];
                return 0;
            }

            public static int DI(Processor Processor, Opcode Opcode)
            {
                // Clearing 0x20 also drops a pending enable from EI. Bits above 0xFF, including
                // the 0x100 bit set by HALT, are cleared as well.
                Processor.IFF &= 0xDE; // ~0x21
                return 0;
            }

            public static int EI(Processor Processor, Opcode Opcode)
            {
                // Sets only the pending bit 0x20. Run turns it into bit 0 right after this
                // instruction and skips dispatch on that step, so the earliest interrupt comes
                // after the following instruction.
                Processor.IFF |= 0x20;
                return 0;
            }

            public static int HALT(Processor Processor, Opcode Opcode)
            {
                // With bit 0 set, PC is moved back onto HALT and bit 0x80 is set. Each Run step
                // then re-executes HALT for 4 cycles until an interrupt is dispatched, and
                // dispatch moves PC past HALT before pushing it.
                if ((Processor.IFF & 1) != 0)
                {
                    Processor.PC--;
                    Processor.IFF |= 128;
                }
                else
                {
                    // With bit 0 clear, the bytes at 0xFF0F and 0xFFFF are ANDed. If they share a
                    // bit, 0x100 is set and HALT ends at once, and Run then executes the next byte
                    // without advancing PC. A following 0x3E therefore reads its own opcode byte
                    // as the immediate and loads 0x3E into A.
                    if ((Processor.Memory.ReadU8(0xFF0F) & Processor.Memory.ReadU8(0xFFFF)) != 0)
                    {
                        Processor.IFF |= 256;
                    }
                    else
                    {
                        // Otherwise PC is moved back and both 0x80 and bit 0 are set. The loop
                        // keeps re-executing HALT, and since Run's dispatch needs bit 0, a pending
                        // enabled interrupt can end it.
                        Processor.PC--;
                        Processor.IFF |= 129;
                    }
                }

                return 0;
            }

            public static int ILLEGAL(Processor Processor, Opcode Opcode)
            {
                // Does nothing beyond its 4 cycles; PC has already moved past the byte.
                return 0;
            }

            public static int NOP(Processor Processor, Opcode Opcode)
            {
                // Costs only its 4 base cycles.
                return 0;
            }

            public static int SCF(Processor Processor, Opcode Opcode)
            {
                // Sets C, clears H and N, and leaves Z.
                Processor.CarryFlag = true;
                Processor.HalfCarryFlag = false;
                Processor.NegativeFlag = false;
                return 0;
            }

            public static int STOP(Processor Processor, Opcode Opcode)
            {
                // With KEY1 present, STOP calls its SpeedSwitch; without it, STOP does nothing
                // else. Run reads KEY1.Speed only when it next adds cycles, so a new speed applies
                // from the next Run call.
                if (Processor.KEY1 != null)
                {
                    Processor.KEY1.SpeedSwitch();
                }
                return 0;
            }

            // JMP

            public static int JP(Processor Processor, Opcode Opcode)
            {
                // Replaces PC with the operand; the jump costs only the base 10.
                Processor.PC = Processor.Memory.ReadU16(Processor.PC);
                return 0;
            }

            public static int JP_CC(Processor Processor, Opcode Opcode)
            {
                // The target is read and skipped before the test, so an untaken jump already sits
                // on the next instruction. Both outcomes return 0 extra cycles.
                ushort Address = Processor.Memory.ReadU16(Processor.PC);
                Processor.PC += 2;

                switch ((Conditions)(Opcode.Value >> 3 & 3))
                {
                    case Conditions.NZ:
                        if (Processor.ZeroFlag)
                        {
                            return 0;
                        }
                        break;
                    case Conditions.Z:
                        if (!Processor.ZeroFlag)
                        {
                            return 0;
                        }
                        break;
                    case Conditions.NC:
                        if (Processor.CarryFlag)
                        {
                            return 0;
                        }
                        break;
                    case Conditions.C:
                        if (!Processor.CarryFlag)
                        {
                            return 0;
                        }
                        break;
                }
                Processor.PC = Address;
                return 0;
            }

            public static int JR(Processor Processor, Opcode Opcode)
            {
                // PC points at the offset byte, so the target is PC + 1 + offset. JR at 0x0200
                // with offset 0x05 lands at 0x0201 + 1 + 5 = 0x0207, and offset 0xFE jumps back to
                // the JR itself.
                Processor.PC = (ushort)(Processor.PC + 1 + Processor.Memory.ReadS8(Processor.PC));
                return 0;
            }
            public static int JR_CC(Processor Processor, Opcode Opcode)
            {
                // PC++ leaves PC on the next instruction, so the target is PC + offset without the
                // extra 1 that JR adds.
                var Relative = Processor.Memory.ReadS8(Processor.PC++);

                switch ((Conditions)(Opcode.Value >> 3 & 3))
                {
                    case Conditions.NZ:
                        if (!Processor.ZeroFlag)
                        {
                            Processor.PC = (ushort)(Processor.PC + Relative);
                            // A taken branch costs 7 + 5 = 12, matching JR; an untaken one falls
                            // through to return 0.
                            return 5;
                        }
                        break;
                    case Conditions.Z:
                        if (Processor.ZeroFlag)
                        {
                            Processor.PC = (ushort)(Processor.PC + Relative);
                            return 5;
                        }
                        break;
                    case Conditions.NC:
                        if (!Processor.CarryFlag)
                        {
                            Processor.PC = (ushort)(Processor.PC + Relative);
                            return 5;
                        }
                        break;
                    case Conditions.C:
                        if (Processor.CarryFlag)
                        {
                            Processor.PC = (ushort)(Processor.PC + Relative);
                            return 5;
                        }
                        break;
                }
                return 0;
            }
        }

        /// <summary>
        /// Source of memory, the hardware registers and InterruptMask, the pending-interrupt bits
        /// that Run copies into IF and clears on dispatch.
        /// </summary>
        private readonly IConsole Console = null;
        /// <summary>
        /// Cycle balance. Run adds the budget for elapsed time and subtracts each instruction's
        /// cost, so overspend carries into the next call as a negative start. It is saved and
        /// loaded with the state.
        /// </summary>
        private double Cycles = 0;
        /// <summary>
        /// Enable register: Run dispatches only interrupts whose bit is set both here and in
        /// InterruptMask.
        /// </summary>
        private readonly IE IE = null;
        private readonly IF IF = null;
        /// <summary>
        /// May be null, in which case Run skips the transfer stall.
        /// </summary>
        private readonly HDMA HDMA = null;
        /// <summary>
        /// Null on consoles without KEY1; the constructor, Run and STOP all branch on it.
        /// </summary>
        private readonly KEY1 KEY1 = null;
        private readonly IMemory Memory = null;

        /// <summary>
        /// Interrupt and halt state bits. 0x01 lets Run dispatch interrupts and 0x20 is a pending
        /// enable from EI. 0x80 marks HALT spinning on its own opcode, and 0x100 makes the next
        /// fetch keep PC in place.
        /// </summary>
        private ushort IFF = 0;
        /// <summary>
        /// Execution starts at 0x0100 unless Load replaces it.
        /// </summary>
        private ushort PC = 0x0100;

        /// <summary>
        /// Names in register-index order 0-7, where index 6 is the byte at HL, matching
        /// GetRegisterValue and SetRegisterValue.
        /// </summary>
        protected readonly string[] RegisterNameArray = new string[] { "B", "C", "D", "E", "H", "L", "(HL)", "A" };

        /// <summary>
        /// Backing store for every register, in the order 0 BC, 1 DE, 2 HL, 3 SP, 4 AF that the
        /// opcode bit fields and the save format assume. The initializers are the starting values.
        /// </summary>
        private readonly RegisterPair[] RegisterPairArray = new RegisterPair[]
        {
            new RegisterPair(0x0013),
            new RegisterPair(0x00D8),
            new RegisterPair(0x014D),
            new RegisterPair(0xFFFE),
            new RegisterPair(0x01B0)
        };

        /// <summary>
        /// Pair names in RegisterPairArray order, used by the %R and %P placeholders.
        /// </summary>
        protected readonly string[] RegisterPairNameArray = new string[] { "BC", "DE", "HL", "SP", "AF" };

        /// <summary>
        /// Takes memory and the IE, IF, HDMA and KEY1 registers from the console. HDMA and KEY1 are
        /// null-checked wherever they are used; IE and IF are not.
        /// </summary>
        public Processor(IConsole Console)
        {
            this.Console = Console;
            Memory = Console.Memory;
            this.IE = Console.GetRegister<IE>();
            this.IF = Console.GetRegister<IF>();
            this.HDMA = Console.GetRegister<HDMA>();
            this.KEY1 = Console.GetRegister<KEY1>();

            // With KEY1 present, AF, BC, DE and HL get a second set of start values, while SP and
            // PC keep theirs.
            if (this.KEY1 != null) // if GBC
            {
                this.AF = 0x11B0;
                this.BC = 0x0000;
                this.DE = 0xFF56;
                this.HL = 0x000D;
            }
        }

        /// <summary>
        /// Reads the layout Save writes: tag, version 0, Cycles, IFF, PC, then the five pairs in
        /// BC, DE, HL, SP, AF order. A wrong tag or version returns false before any state changes,
        /// though bytes already read are not put back.
        /// </summary>
        public bool Load(BinaryReader BinaryReader)
        {
            if (BinaryReader.ReadString() != "Processor") { return false; }
            if (BinaryReader.ReadInt32() != 0) { return false; }

            Cycles = BinaryReader.ReadDouble();
            IFF = BinaryReader.ReadUInt16();
            PC = BinaryReader.ReadUInt16();

            // Assigning through the array index updates each struct in place.
            for (int Index = 0; Index < RegisterPairArray.Length; Index++)
            {
                RegisterPairArray[Index].Value = BinaryReader.ReadUInt16();
            }

            return true;
        }

        /// <summary>
        /// Converts TimePassed into cycles at 4194304 per unit, times KEY1.Speed when present, and
        /// runs instructions until the balance is spent. TimePassed 1/60 at speed 1 adds about
        /// 69905 cycles. The last instruction may overshoot, leaving a negative balance for the
        /// next call.
        /// </summary>
        public void Run(double TimePassed)
        {
            // The local shares its type's name; Opcode.Table below still resolves to the static
            // table.
            Opcode Opcode = null;
            Cycles += 4194304.0 * ((this.KEY1 != null) ? this.KEY1.Speed : 1) * TimePassed;

            while (Cycles > 0)
            {
                // PC++ moves past the opcode before the handler runs, so handlers see PC on their
                // first operand byte.
                var Value = Memory.ReadU8(PC++);

                // Bit 0x100 from HALT undoes this fetch's advance once. The byte just read still
                // executes, but its operands, or the next fetch, start from that same address.
                if ((IFF & 256) != 0)
                {
                    IFF &= 0xFF;
                    PC--;
                }

                // 0xCB is a prefix: the next byte selects the TableCB entry, and PC ends past both
                // bytes.
                if (Value != 0xCB)
                {
                    Opcode = Opcode.Table[Value];
                }
                else
                {
                    Value = Memory.ReadU8(PC++);
                    Opcode = Opcode.TableCB[Value];
                }

                // Cost is the entry's base cycles plus the handler's extra for taken branches. The
                // handler always runs in full, however little balance remains.
                Cycles -= Opcode.Cycles + Opcode.Function(this, Opcode);

                // After a transfer sets HaltFlag, the CPU is charged 231 plus 16 times the low
                // seven bits of HDMA byte 5. A value of 3 costs 231 + 48 = 279 cycles.
                if (this.HDMA != null && this.HDMA.HaltFlag)
                {
                    this.HDMA.HaltFlag = false;
                    Cycles -= 231 + ((HDMA[5] & 0x7F) << 4);
                }

                // IF is overwritten from the console's pending mask after every instruction.
                IF.Value = (byte)Console.InterruptMask;

                // A pending EI becomes the enable bit here, and the else-if keeps dispatch from
                // running in this same step.
                if ((IFF & 0x20) != 0)
                {
                    IFF &= 0xDF;
                    IFF |= 0x0001;
                }
                else if ((IFF & 1) != 0 && Console.InterruptMask != 0 && IE.Value != 0)
                {
                    // Lower bits win: the loop takes the first index pending in both InterruptMask
                    // and IE, then stops. Only bits 0-4 are checked.
                    for (int Index = 0; Index < 5; Index++)
                    {
                        if ((Console.InterruptMask & (1 << Index)) != 0 && (IE.Value & (1 << Index)) != 0)
                        {
                            // If HALT was spinning on its own opcode, PC steps past it so the
                            // pushed return address is the instruction after HALT.
                            if ((IFF & 0x0080) != 0)
                            {
                                PC++;
                                IFF &= 0x7F;
                            }

                            // Clearing bit 0 blocks further dispatch until RETI or EI sets it
                            // again. The serviced bit is cleared in both the console mask and IF.
                            IFF &= 0x7E;
                            Console.InterruptMask &= (byte)~(1 << Index);
                            IF.Value &= (byte)~(1 << Index);
                            SP -= 2;
                            Memory.WriteU16(SP, PC);
                            // Vectors are 8 bytes apart from 0x40: index 0 goes to 0x40, index 2
                            // to 0x50 and index 4 to 0x60.
                            PC = (ushort)(0x40 + (Index << 3));
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes tag, version 0, Cycles, IFF, PC and the five pairs. Load reads the same order, so
        /// a change to one must be made to both.
        /// </summary>
        public bool Save(BinaryWriter BinaryWriter)
        {
            BinaryWriter.Write("Processor");
            BinaryWriter.Write(0);

            BinaryWriter.Write(Cycles);
            // IFF and PC are ushort, so these writes use the two-byte overloads that Load's
            // ReadUInt16 expects.
            BinaryWriter.Write(IFF);
            BinaryWriter.Write(PC);

            for (int Index = 0; Index < RegisterPairArray.Length; Index++)
            {
                BinaryWriter.Write(RegisterPairArray[Index].Value);
            }

            return true;
        }

        /// <summary>
        /// A is the upper byte of AF, so writing A leaves F untouched.
        /// </summary>
        private byte A
        {
            get
            {
                return RegisterPairArray[4].UpperByte;
            }
            set
            {
                RegisterPairArray[4].UpperByte = value;
            }
        }

        private ushort AF
        {
            get
            {
                return RegisterPairArray[4].Value;
            }
            set
            {
                RegisterPairArray[4].Value = value;
            }
        }

        private ushort BC
        {
            get
            {
                return RegisterPairArray[0].Value;
            }
            set
            {
                RegisterPairArray[0].Value = value;
            }
        }

        /// <summary>
        /// BC's low byte, used for 0xFF00 + C addressing.
        /// </summary>
        private byte C
        {
            get
            {
                return RegisterPairArray[0].LowerByte;
            }
            set
            {
                RegisterPairArray[0].LowerByte = value;
            }
        }

        private ushort DE
        {
            get
            {
                return RegisterPairArray[1].Value;
            }
            set
            {
                RegisterPairArray[1].Value = value;
            }
        }

        /// <summary>
        /// Flag byte with Z 0x80, N 0x40, H 0x20 and C 0x10; the flag properties below read and
        /// write these bits.
        /// </summary>
        private byte F
        {
            get
            {
                return RegisterPairArray[4].LowerByte;
            }

            set
            {
                RegisterPairArray[4].LowerByte = value;
            }
        }

        private ushort HL
        {
            get
            {
                return RegisterPairArray[2].Value;
            }
            set
            {
                RegisterPairArray[2].Value = value;
            }
        }

        private ushort SP
        {
            get
            {
                return RegisterPairArray[3].Value;
            }
            set
            {
                RegisterPairArray[3].Value = value;
            }
        }

        /// <summary>
        /// Maps index 0-7 to B, C, D, E, H, L, the byte at HL and A. Even indices 0, 2 and 4 are
        /// the upper byte of pair Index &gt;&gt; 1, and odd 1, 3 and 5 the lower, so 5 gives L.
        /// Callers pass values masked with &amp; 7.
        /// </summary>
        protected byte GetRegisterValue(int Index)
        {
            switch (Index)
            {
                case 0:
                case 2:
                case 4:
                    return RegisterPairArray[Index >> 1].UpperByte;
                case 6:
                    return Memory.ReadU8(HL);
                case 7:
                    return A;
                default:
                    return RegisterPairArray[Index >> 1].LowerByte;
            }
        }

        /// <summary>
        /// Variant for ALU instructions: with UsePC, index 6 reads the immediate at PC and advances
        /// PC instead of reading at HL. Other indices behave as in the one-argument form.
        /// </summary>
        protected byte GetRegisterValue(int Index, bool UsePC)
        {
            switch (Index)
            {
                case 0:
                case 2:
                case 4:
                    return RegisterPairArray[Index >> 1].UpperByte;
                case 6:
                    return UsePC ? Memory.ReadU8(PC++) : Memory.ReadU8(HL);
                case 7:
                    return A;
                default:
                    return RegisterPairArray[Index >> 1].LowerByte;
            }
        }

        /// <summary>
        /// Write counterpart of GetRegisterValue with the same index mapping. Index 6 writes memory
        /// at HL, and 7 writes only the upper byte of AF.
        /// </summary>
        protected void SetRegisterValue(int Index, byte Value)
        {
            switch (Index)
            {
                case 0:
                case 2:
                case 4:
                    RegisterPairArray[Index >> 1].UpperByte = Value;
                    break;
                case 6:
                    Memory.WriteU8(HL, Value);
                    break;
                case 7:
                    A = Value;
                    break;
                default:
                    RegisterPairArray[Index >> 1].LowerByte = Value;
                    break;
            }
        }

        /// <summary>
        /// Each flag property sets or clears one bit of F and leaves the others, so handlers can
        /// update flags one at a time in any order.
        /// </summary>
        private bool CarryFlag
        {
            get
            {
                return (F & 0x10) != 0;
            }
            set
            {
                if (value)
                {
                    F |= 0x10;
                }
                else
                {
                    F &= 0xEF;
                }
            }
        }

        /// <summary>
        /// Bit 0x20 of F. Within this file only DAA reads it; the arithmetic handlers set it.
        /// </summary>
        private bool HalfCarryFlag
        {
            get
            {
                return (F & 0x20) != 0;
            }
            set
            {
                if (value)
                {
                    F |= 0x20;
                }
                else
                {
                    F &= 0xDF;
                }
            }
        }

        /// <summary>
        /// Bit 0x40 of F, set by subtractions and read by DAA to build its index.
        /// </summary>
        private bool NegativeFlag
        {
            get
            {
                return (F & 0x40) != 0;
            }
            set
            {
                if (value)
                {
                    F |= 0x40;
                }
                else
                {
                    F &= 0xBF;
                }
            }
        }

        /// <summary>
        /// Bit 0x80 of F, tested by the NZ and Z branch conditions.
        /// </summary>
        private bool ZeroFlag
        {
            get
            {
                return (F & 0x80) != 0;
            }
            set
            {
                if (value)
                {
                    F |= 0x80;
                }
                else
                {
                    F &= 0x7F;
                }
            }
        }

        /// <summary>
        /// Clears Z, N, H and C together and keeps F's low nibble; handlers call it before setting
        /// the flags they compute.
        /// </summary>
        private void ClearFlags()
        {
            F &= 0x0F;
        }
    }
}
