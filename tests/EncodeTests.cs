/*
 * Checks that Encode.LoadFromFile detects a file's encoding and decodes it, and that SaveToFile
 * writes the expected number of bytes. Bytes encodes text with the .NET Encoding for a codepage,
 * with its preamble in front when asked. Load writes those bytes to a temp file and reads them
 * back. The theory pairs each codepage with the EncodeType the loader should report.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using EncodeType = Mery.Encode.EncodeType;

namespace Mery.Tests {
	public class EncodeTests {
		/// <summary>
		/// Support's static constructor registers EucJpEncodingProvider before Bytes asks for
		/// codepage 20932.
		/// </summary>
		static EncodeTests() { Support.Init(); }

		static string Load(byte[] bytes, out EncodeType type) {
			var path = Path.GetTempFileName();
			File.WriteAllBytes(path, bytes);
			return new Encode().LoadFromFile(path, out type);
		}

		static byte[] Bytes(int codepage, string text, bool bom = false) {
			var encoding = Encoding.GetEncoding(codepage);
			// Without bom the bytes are the encoded text alone, so the UTF-8 and UTF-16 cases with
			// false must be found without a byte-order mark.
			return (bom ? encoding.GetPreamble() : new byte[0]).Concat(encoding.GetBytes(text)).ToArray();
		}

		[Theory]
		[InlineData(20127, "plain text", EncodeType.Ascii, false)]
		[InlineData(932, "こんにちは、世界", EncodeType.ShiftJIS, false)]
		[InlineData(20932, "こんにちは", EncodeType.EUC, false)]
		[InlineData(20932, "東京都千代田区", EncodeType.EUC, false)]
		[InlineData(50220, "日本語のテキスト", EncodeType.JIS, false)]
		[InlineData(65000, "a 日本 and 語 b", EncodeType.UTF7, false)]
		[InlineData(65001, "日本語 UTF-8", EncodeType.UTF8, false)]
		[InlineData(65001, "日本語 UTF-8 BOM", EncodeType.UTF8_BOM, true)]
		[InlineData(1200, "UTF-16 日本語", EncodeType.UTF16, true)]
		[InlineData(1201, "UTF-16 BE 日本語", EncodeType.UTF16_BE, true)]
		public void LoadFromFile_DetectsTheEncodingAndDecodes(int codepage, string text, EncodeType expected, bool bom) {
			EncodeType type;
			Assert.Equal(text, Load(Bytes(codepage, text, bom), out type));
			Assert.Equal(expected, type);
		}

		[Fact]
		public void LoadFromFile_JisHalfWidthKatakanaEscape_IsJis() {
			// "ｱｲｳｴｵ" as ISO-2022-JP writes it: ESC ( I, the katakana, ESC ( B
			EncodeType type;
			var text = Load(new byte[] { 0x1B, 0x28, 0x49, 0x31, 0x32, 0x33, 0x34, 0x35, 0x1B, 0x28, 0x42 }, out type);
			Assert.Equal(EncodeType.JIS, type);
			Assert.Equal("ｱｲｳｴｵ", text);
		}

		[Fact]
		public void LoadFromFile_ZeroByte_LoadsAsEmptyUnknown() {
			EncodeType type;
			// A 0x00 byte makes the load return empty text with type Unkown, spelled as the enum
			// has it.
			Assert.Equal("", Load(new byte[] { 0x41, 0x00, 0x42 }, out type));
			Assert.Equal(EncodeType.Unkown, type);
		}

		[Theory]
		[InlineData(EncodeType.UTF8_BOM, 3 + 3)]
		[InlineData(EncodeType.UTF16, 2 + 6)]
		[InlineData(EncodeType.UTF16_BE, 2 + 6)]
		[InlineData(EncodeType.ShiftJIS, 3)]
		public void SaveToFile_CountsTheBomAndLoadsBack(EncodeType type, int count) {
			var path = Path.GetTempFileName();
			Assert.Equal(count, new Encode().SaveToFile(path, "abc", type));
			Assert.Equal(count, new FileInfo(path).Length);
			EncodeType loaded;
			Assert.Equal("abc", new Encode().LoadFromFile(path, out loaded));
			// Shift-JIS "abc" is plain ASCII bytes, so it loads back as Ascii.
			Assert.Equal(type == EncodeType.ShiftJIS ? EncodeType.Ascii : type, loaded);
		}
	}
}
