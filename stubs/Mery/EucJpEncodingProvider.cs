// STAND-IN for Windows' code page 20932 (EUC-JP), which Mono lacks: hands it on to Mono's code
// page 51932 (EUC-JP, from the I18N.CJK package). The stand-in editor and the tests register it.
using System.Text;

namespace Mery.Standin {
	public class EucJpEncodingProvider : EncodingProvider {
		public override Encoding GetEncoding(int codepage) {
			return codepage == 20932 ? Encoding.GetEncoding(51932) : null;
		}

		public override Encoding GetEncoding(string name) {
			return null;
		}

		public static void Register() {
			Encoding.RegisterProvider(new EucJpEncodingProvider());
		}
	}
}
