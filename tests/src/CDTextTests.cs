/*
 * Checks the CD-Text encoder: its CRC, and the exact packs it builds for disc and track fields in
 * one or two languages. Pack returns bytes 0–15 of a block as hex, after checking that bytes 16–17
 * hold the complement of Crc16 over them, high byte first. Each expected string is a 4-byte header
 * (type, track, sequence number, block and character position) followed by 12 data bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Valvidor.Burner;
using Xunit;

namespace Valvidor.Tests
{
    public class CDTextTests
    {
        /// <summary>
        /// Bytes 0-15 of a pack in hex, after checking that bytes 16-17 hold their inverted CRC.
        /// </summary>
        private static string Pack(CDTextBlock b)
        {
            byte[] p = new byte[16];
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 16; i++)
            {
                p[i] = b.GetPacketByte(i);
                sb.Append(p[i].ToString("x2"));
            }
            // The CRC is stored inverted, high byte in byte 16 and low byte in byte 17.
            ushort crc = (ushort)~CDTextEncoderDecoder.Crc16(p, 16);
            Assert.Equal(crc, b.GetPacketByte(16) << 8 | b.GetPacketByte(17));
            return sb.ToString();
        }

        private static CDTextField Text(CDTextField.TextFieldType t, byte language, string s)
        {
            return new CDTextField(t, language, new CDTextDataString(s));
        }

        [Fact]
        public void CrcIsCcittWithZeroStart()
        {
            // "123456789" is the usual CRC check string. 0x31c3 is its CRC-16 with polynomial
            // 0x1021 and a start value of zero.
            Assert.Equal(0x31c3, CDTextEncoderDecoder.Crc16(Encoding.ASCII.GetBytes("123456789"), 9));
        }

        [Fact]
        public void DiskAndTrackTextIsCutIntoPacksWithTrackAndCharacterPositions()
        {
            List<CDTextField> disc = new List<CDTextField>();
            disc.Add(Text(CDTextField.TextFieldType.Title, 0, "Greatest Hits 1999"));
            disc.Add(Text(CDTextField.TextFieldType.Performer, 0, "Band"));
            disc.Add(new CDTextField(CDTextField.TextFieldType.Genre, 0, new CDTextDataGenre(23, "")));

            CDTextEncoderDecoder enc = new CDTextEncoderDecoder(disc, 2);
            enc.AddLanguage(CDTextEncoderDecoder.LanguageType.English);
            enc.SetTrackCDText(1, new List<CDTextField> { Text(CDTextField.TextFieldType.Title, 0, "One") });
            enc.SetTrackCDText(2, new List<CDTextField> { Text(CDTextField.TextFieldType.Title, 0, "Two") });
            IList<CDTextBlock> packs = enc.Encode();

            // Header byte 3 is the character position in the current string. "Greatest Hit" fills
            // the first pack with 12 characters, so pack 1 resumes at position 0x0c. Pack 1 ends
            // with the "T" of track 2's "Two", so pack 2 is for track 2 and resumes at position 1
            // with "wo". The genre pack holds code 0x0017 (23) followed by the empty text's
            // terminator.
            string[] expected =
            {
                "80000000" + "4772656174657374204869 74".Replace(" ", ""),
                "8000010c" + "73203139393900 4f6e6500 54".Replace(" ", ""),
                "80020201" + "776f00" + "000000000000000000",
                "81000300" + "42616e64000000" + "0000000000",
                "87000400" + "001700" + "000000000000000000",
                // size information: ISO 8859-1, tracks 1-2, 3 title packs, 1 performer, 1 genre,
                // 3 size packs, last sequence number 7, English
                "8f000500" + "000102000301000000000001",
                "8f010600" + "000000000000000307000000",
                "8f020700" + "000000000900000000000000"
            };
            // There are eight packs: three title packs, one performer pack, one genre pack and
            // three size-information packs, with sequence numbers 0 to 7.
            Assert.Equal(expected.Length, packs.Count);
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.Equal(expected[i], Pack(packs[i]));
            }
        }

        [Fact]
        public void EachLanguageIsABlockAndSequenceNumbersRunOnAcrossBlocks()
        {
            List<CDTextField> disc = new List<CDTextField>();
            disc.Add(Text(CDTextField.TextFieldType.Title, 0, "Hello"));
            disc.Add(Text(CDTextField.TextFieldType.Title, 1, "Hallo"));

            CDTextEncoderDecoder enc = new CDTextEncoderDecoder(disc, 1);
            enc.AddLanguage(CDTextEncoderDecoder.LanguageType.English);
            enc.AddLanguage(CDTextEncoderDecoder.LanguageType.German);
            IList<CDTextBlock> packs = enc.Encode();

            // Each language forms its own block of one title pack and three size packs, so 2 × 4 =
            // 8 packs.
            Assert.Equal(8, packs.Count);
            Assert.Equal("80000000" + "48656c6c6f0000" + "0000000000", Pack(packs[0]));
            // Byte 3 is 0x10 because the block number (1) sits in its high nibble, with character
            // position 0. The sequence number continues at 4 instead of restarting.
            Assert.Equal("80000410" + "48616c6c6f0000" + "0000000000", Pack(packs[4]));
            Assert.Equal("8f000510" + "000101000100000000000000", Pack(packs[5]));
            // last sequence numbers 3 and 7, languages English and German
            Assert.Equal("8f010610" + "000000000000000303070000", Pack(packs[6]));
            Assert.Equal("8f020710" + "000000000908000000000000", Pack(packs[7]));
        }
    }
}
