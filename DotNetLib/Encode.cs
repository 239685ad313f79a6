/*
 * Loads and saves text files in one of several Japanese or Unicode encodings. LoadFromFile reads
 * the whole file and lets CheckEncodeType guess the encoding and the BOM length. It then decodes
 * the bytes after the BOM with the Encoding that GetEncoding maps the guess to. SaveToFile maps
 * the chosen type the same way and writes an optional preamble before the encoded text.
 * CheckEncodeType looks for a BOM, rejects any data holding a zero byte, and then walks the bytes
 * once while separate JIS, UTF-7, UTF-8, Shift_JIS and EUC checkers each keep their own position
 * and counters.
 */
using System;
using System.Text;
using System.IO;

namespace Mery
{
    public class Encode
    {
        /// <summary>
        /// UTF16_LE has the same value as UTF16, so the two cannot be told apart, and UTF16_BE
        /// takes the next value. GetEncoding has no case for Auto or Unkown, so both map to
        /// Encoding.Default.
        /// </summary>
        public enum EncodeType
        {
            Auto,
            Unkown,
            Ascii,
            ShiftJIS,
            EUC,
            JIS,
            UTF16,
            UTF16_LE = UTF16,
            UTF16_BE,
            UTF8,
            UTF8_BOM,
            UTF7
        }

        /// <summary>
        /// The detected type is passed back through type even when it is Unkown, in which case the
        /// returned text is empty. An empty file meets no checker and comes back as Ascii with an
        /// empty string.
        /// </summary>
        public string LoadFromFile(string filePath, out EncodeType type)
        {
            byte[] bytes = null;
            using (FileStream istr  = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                bytes = new byte[istr.Length];
                istr.Read(bytes, 0, (int)istr.Length);
            }

            // start receives the BOM length: 2 for UTF-16, 3 for UTF-8 with BOM and 0 otherwise,
            // so the BOM never appears in the decoded text.
            int start = 0;
            type = CheckEncodeType(bytes, out start);

            // Unkown comes from a zero byte in data without a BOM, or from a step where all
            // remaining checkers reject the bytes together.
            if (type == EncodeType.Unkown)
                return "";

            return GetEncoding(type).GetString(bytes, start, bytes.Length - start);

        }

        /// <summary>
        /// Returns the number of bytes written, BOM included. For example, a one-character string
        /// that takes three bytes in UTF-8, saved as UTF8_BOM, gives 3 + 3 = 6.
        /// </summary>
        public int SaveToFile(string filePath, string text, EncodeType type)
        {
            // UTF8_BOM and the UTF16 types get an explicit preamble, since GetBytes never emits
            // one and LoadFromFile tells UTF-16 only by its BOM.
            byte[] bom = type == EncodeType.UTF8_BOM || type == EncodeType.UTF16 || type == EncodeType.UTF16_BE ? GetEncoding(type).GetPreamble() : new byte[0];

            var bytes = GetEncoding(type).GetBytes(text);

            // FileMode.Create replaces any existing file, so a shorter save leaves no trailing
            // bytes from the old content.
            using (var ostr = new FileStream (filePath, FileMode.Create, FileAccess.Write))
            {
                ostr.Write(bom, 0, bom.Length);
                ostr.Write(bytes, 0, bytes.Length);
                return bom.Length + bytes.Length;
            }

        }


        /// <summary>
        /// Code page 20932 is EUC-JP, 50220 is ISO-2022-JP and 932 is Shift_JIS. UTF8 and UTF8_BOM
        /// share one Encoding, because the callers handle the BOM through GetPreamble and the start
        /// offset.
        /// </summary>
        private Encoding GetEncoding(EncodeType type)
        {
            switch (type)
            {
                case EncodeType.Ascii:
                    return Encoding.ASCII;
                case EncodeType.EUC:
                    return Encoding.GetEncoding(20932);
                case EncodeType.JIS:
                    return Encoding.GetEncoding(50220);
                case EncodeType.ShiftJIS:
                    return Encoding.GetEncoding(932);
                case EncodeType.UTF16:
                    return Encoding.Unicode;
                case EncodeType.UTF16_BE:
                    return Encoding.BigEndianUnicode;
                case EncodeType.UTF8:
                case EncodeType.UTF8_BOM:
                    return Encoding.UTF8;
                case EncodeType.UTF7:
                    return Encoding.UTF7;
                default:
                    return Encoding.Default;
            }

        }

        // 文字コード判別クラス
        // 注意
        // 出力結果は保証しないので、目安として利用してください
        // Big5,GB2312の判定が出来ませんでした
        // Ascii文字のみで構成されている場合：ASCIIで判定
        // SJIS,EUC,JIS,UTF8,UNICODEBIGENDIANのいずれか：それっぽい物を検出
        // 上記以外の文字コードの場合：UNKNOWN
        private EncodeType CheckEncodeType(byte[] bytes, out int bomLength)
        {
            bomLength = 0;
            EncodeType type = EncodeType.Unkown;
            int posUtf7 = 0;      //UTF7チェッカーのチェック位置  
            int posUtf8 = 0;      //UTF8チェッカーのチェック位置  
            int posSjis = 0;      //SjisEUCチェッカーのチェック位置  
            int posEuc = 0;      //SjisEUCチェッカーのチェック位置  
            int chkfault = 3;      //チェンジャーが帰る場所  
            int utf7cnt = 0;      //UTF7コード数 
            int utf8cnt = 0;      //UTF8コード数  
            int sjiscnt = 0;      //SjisEUCコード数  
            int euccnt = 0;      //SjisEUCコード数  

            // 先頭バイトでUTF16LEかUTF16BEか、それ以外かチェック
            if (bytes.Length > 1)
            {
                byte top = bytes[0];
                byte next = bytes[1];
                byte nn = bytes.Length > 2 ? bytes[2] : (byte)0;
                // Any two leading bytes in the range FE to FF count as a UTF-16 BOM. Only FE FF is
                // big-endian, so FF FE, FF FF and FE FE are all read as little-endian.
                if (top > 0xfd && next > 0xfd)
                {
                    bomLength = 2;
                    type = EncodeType.UTF16;
                    if (top == 0xfe && next == 0xff)
                        type = EncodeType.UTF16_BE;
                    return type;
                }
                else if (top == 0xef && next == 0xbb && nn == 0xbf)
                {
                    // nn reads as 0 in two-byte data, so EF BB alone is not taken as a UTF-8 BOM.
                    bomLength = 3;
                    return EncodeType.UTF8_BOM;
                }
            }

            // NULLが含まれていたらバイナリファイル扱い
            for (int i = 0; i < bytes.Length; i++)
            {
                // BOM-less UTF-16 holding any ASCII character contains a zero byte, so it ends up
                // here as Unkown too.
                if (bytes[i] == 0x00)
                    return EncodeType.Unkown;
            }

            posUtf7 = 0;
            posUtf8 = 0;
            posSjis = 0;
            posEuc = 0;
            // chkfault is a budget shared by the UTF-8, Shift_JIS and EUC checkers. A checker
            // fails at most once, because failing sets its position to -1. Once two have failed,
            // the loop stops and decides.
            chkfault = 3;	//チェックフォルトの回数がここまできたらやめる 
            utf7cnt = 0;
            utf8cnt = 0;
            sjiscnt = 0;
            euccnt = 0;
            // type becomes Unkown at the first byte above 0x7F, and nothing in the loop sets it
            // back, so the JIS and UTF-7 checks cover only the leading all-ASCII part.
            type = EncodeType.Ascii;

            // A checker runs only when the loop has reached its own position, which is the start
            // of the next sequence it expects. Bytes it already consumed as trail bytes are
            // skipped, and a position of -1 switches it off for good.
            for (int wordpos = 0; wordpos < bytes.Length; wordpos++)
            {
                if (type == EncodeType.Ascii)
                {
                    //ASCIIだったとき

                    //Sjisだった時最初に不正になるのが0x80以上(nextbyte)
                    if (bytes[wordpos] > 0x7F)
                    {
                        type = EncodeType.Unkown;
                    }
                    // JISチェッカー
                    else if (bytes[wordpos] == 0x1b)
                    {
                        if (wordpos + 2 < bytes.Length)
                        {
                            char ch = (char)bytes[wordpos + 1];

                            // $@,$B
                            // KSC5601も可（削除）。
                            // 0x1B+'&@'+0x1B+'$B'や0x1B+'$(B'終わりのシーケンスは考慮しない。

                            // (J,(B
                            // 終りに(J、又は(B
                            // 常時使われるのはこれ。
                            if (ch == '$')
                            {
                                ch = (char)bytes[wordpos + 2];
                                if (ch == '@' || ch == 'B' || ch == '(')
                                    return EncodeType.JIS;
                            }
                            // iso2022jp
                            else if (ch == '(')
                            {
                                ch = (char)bytes[wordpos + 2];
                                if (ch == 'B' || ch == 'I' || ch == 'J')
                                    return EncodeType.JIS;
                            }
                        }
                    }
                    // UTF7チェッカー
                    else if (0 <= posUtf7 && posUtf7 <= wordpos)
                    {
                        //UTF7
                        //  S := '+' {Base64文字列} ['-']
                        //  Base64文字列は、６４進法文字列
                        if (bytes[posUtf7] == '+')
                        {
                            // At a '+', the inner loop scans forward and leaves posUtf7 past the
                            // scanned run, so the outer loop skips UTF-7 checks until it catches
                            // up.
                            posUtf7++;
                            Int32 cntTmp = 0;
                            for (; posUtf7 < bytes.Length; posUtf7++)
                            {
                                byte ch = bytes[posUtf7];
                                if ((0x30 <= ch && ch <= 0x39) || (0x41 <= ch && ch <= 0x5a) || (0x61 <= ch && ch <= 0x7a) || ch == '+' || ch == '/')
                                    cntTmp++;
                                else if (ch == '-')
                                {
                                    // A run is kept only if its base64 bits leave at most 5 over a
                                    // multiple of 16. For example, 3 characters give 18 % 16 = 2
                                    // and pass, 4 give 24 % 16 = 8 and switch the checker off, and
                                    // 8 give 48 % 16 = 0 and pass.
                                    if (cntTmp * 6 % 16 > 5)
                                        posUtf7 = -1;
                                    else
                                    {
                                        // The first valid run only adds its length, from the
                                        // current byte through the '-', to utf7cnt, and a second
                                        // valid run returns UTF7 immediately.
                                        if (utf7cnt > 0)
                                            return EncodeType.UTF7;
                                        posUtf7++;
                                        utf7cnt += posUtf7 - wordpos;
                                    }
                                    break;
                                }
                                else
                                {
                                    // If the data ends before a '-' or other terminator, posUtf7
                                    // stays at the data length instead, and the check never runs
                                    // again.
                                    posUtf7 = -1;
                                    break;
                                }
                            }
                        }
                        else
                            posUtf7++;
                    }

                }

                // UTF8チェッカー
                if (0 <= posUtf8 && posUtf8 <= wordpos)
                {
                    //UTF8
                    //  S := <%x00-7F> / <%xC2-DF> %x80-BF /
                    //           %xE0    %xA0-BF    %x80-BF /
                    //           %xE1-EF %x80-BF    %x80-BF /
                    //           %xF0    %x90-BF    %x80-BF %x80-BF /
                    //           %xF1-F3 %x80-BF    %x80-BF %x80-BF /
                    //           %xF4    %x80-8F    %x80-BF %x80-BF
                    byte cur = bytes[posUtf8];
                    // Bytes past the end read as 0, which fails every trail-byte range, so a
                    // sequence cut off by the end of the data counts as a failure.
                    byte next = posUtf8 + 1 < bytes.Length ? bytes[posUtf8 + 1] : (byte)0;
                    byte nn = posUtf8 + 2 < bytes.Length ? bytes[posUtf8 + 2] : (byte)0;
                    byte nnn = posUtf8 + 3 < bytes.Length ? bytes[posUtf8 + 3] : (byte)0;
                    // ASCII bytes move the position but add nothing to utf8cnt, so only bytes of
                    // accepted multibyte sequences count as UTF-8 evidence.
                    if (cur <= 0x7F)
                    {
                        // ASCII
                        //  s := <%x00-7F>
                        posUtf8++;
                    }
                    else if (0xC2 <= cur && cur <= 0xDF)
                    {
                        // 2byte
                        //  s := <%xC2-DF> %x80-BF
                        if (next != 0 && 0x80 <= next && next <= 0xBF)
                        {
                            posUtf8 += 2;
                            utf8cnt += 2;
                        }
                        else
                        {
                            posUtf8 = -1;
                            chkfault--;
                        }
                    }
                    else if (cur == 0xE0)
                    {
                        // 3byte
                        //  s := %xE0 %xA0-BF %x80-BF
                        if (nn != 0 && 0xA0 <= next && next <= 0xBF && 0x80 <= nn && nn <= 0xBF)
                        {
                            posUtf8 += 3;
                            utf8cnt += 3;
                        }
                        else
                        {
                            posUtf8 = -1;
                            chkfault--;
                        }
                    }
                    else if (0xE1 <= cur && cur <= 0xEF)
                    {
                        // 3byte->文字コードは１区切りUnicodeで検出する
                        //  s := %xE1-EF %x80-BF    %x80-BF
                        if (nn != 0 && 0x80 <= next && next <= 0xBF && 0x80 <= nn && nn <= 0xBF)
                        {
                            posUtf8 += 3;
                            utf8cnt += 3;
                        }
                        else
                        {
                            posUtf8 = -1;
                            chkfault--;
                        }
                    }
                    else if (cur == 0xF0)
                    {
                        // 4byte
                        //  s := %xF0 %x90-BF %x80-BF %x80-BF
                        if (nnn != 0 && 0x90 <= next && next <= 0xBF && 0x80 <= nn && nn <= 0xBF && 0x80 <= nnn && nnn <= 0xBF)
                        {
                            posUtf8 += 4;
                            utf8cnt += 4;
                        }
                        else
                        {
                            posUtf8 = -1;
                            chkfault--;
                        }
                    }
                    else if (0xF1 <= cur && cur <= 0xF3)
                    {
                        // 4byte
                        //  s := %xF1-F3 %x80-BF %x80-BF %x80-BF
                        if (nnn != 0 && 0x80 <= next && next <= 0xBF && 0x80 <= nn && nn <= 0xBF && 0x80 <= nnn && nnn <= 0xBF)
                        {
                            posUtf8 += 4;
                            utf8cnt += 4;
                        }
                        else
                        {
                            posUtf8 = -1;
                            chkfault--;
                        }
                    }
                    else if (cur == 0xF4)
                    {
                        // 4byte
                        //  s := %xF4 %x80-8F %x80-BF %x80-BF
                        if (nnn != 0 && 0x80 <= next && next <= 0x8F && 0x80 <= nn && nn <= 0xBF && 0x80 <= nnn && nnn <= 0xBF)
                        {
                            posUtf8 += 4;
                            utf8cnt += 4;
                        }
                        else
                        {
                            posUtf8 = -1;
                            chkfault--;
                        }
                    }
                    else
                    {
                        // Bytes 0x80 to 0xC1 and 0xF5 to 0xFF cannot start a UTF-8 sequence.
                        posUtf8 = -1;
                        chkfault--;
                    }

                }

                // sjisチェッカー
                if (0 <= posSjis && posSjis <= wordpos)
                {
                    //Shift_JISの文字コード構成は1バイト文字と2バイト文字の混合  
                    //           0x8142 - 0x819g 記号、数学、ギリシャなど  
                    //           0x824f - 0x8298 ひらがな  
                    //           0x8340 - 0x8396 全角カタカナ  
                    //           0x889f - 0xffff 漢字  
                    //           0xA1 - 0xDF     半角カタカナ  
                    byte cur = bytes[posSjis];

                    // Bytes below 0x80, 0x80 itself and 0xA0 to 0xDF are taken as single
                    // characters and add nothing to sjiscnt.
                    if (cur <= 0x7F)
                    {
                        // Ascii
                        posSjis++;
                    }
                    else if (0xA0 <= cur && cur <= 0xDF)
                    {
                        // 半角カタカナ
                        posSjis++;
                    }
                    else if (cur == 0x80)
                    {
                        posSjis++;
                    }
                    else if ((0x81 <= cur && cur <= 0x9F) || (0xE0 <= cur && cur <= 0xFC))
                    {
                        // A lead byte from 0x81 to 0x9F or 0xE0 to 0xFC needs a trail byte from
                        // 0x40 to 0x7E or 0x80 to 0xFC, and an accepted pair adds 2 to sjiscnt.
                        int next = posSjis + 1 < bytes.Length ? bytes[posSjis + 1] : (byte)0;
                        if (next != 0 && (0x40 <= next && next <= 0x7E) || (0x80 <= next && next <= 0xFC))
                        {
                            posSjis += 2;
                            sjiscnt += 2;
                        }
                        else
                        {
                            posSjis = -1;
                            chkfault--;
                        }
                    }
                }

                // EUCチェッカー
                if (0 <= posEuc && posEuc <= wordpos)
                {
                    //EUC-jp/JISX0213
                    //  1byte <%x80-FF>
                    //  2byte <%xA1-FE> <%x41-7E?A%x80-FE?A%xA1-FD?A%x80-A0?AE8-FC?AF9-FEI>
                    byte cur = bytes[posEuc];
                    byte next = posEuc + 1 < bytes.Length ? bytes[posEuc + 1] : (byte)0;
                    byte nn = posEuc + 2 < bytes.Length ? bytes[posEuc + 2] : (byte)0;

                    // 0x8E takes one trail byte A1 to DF, and 0x8F takes two trail bytes A1 to FE.
                    // Leads A1 to FF take one trail byte A1 to FE, and any other byte above 0x7F
                    // fails the checker.
                    if (cur <= 0x7F)
                    {
                        // Ascii
                        posEuc++;
                    }
                    else if (cur == 0x8E)
                    {
                        if (next != 0 && (0xA1 <= next && next <= 0xDF))
                        {
                            posEuc += 2;
                            euccnt += 2;
                        }
                        else
                        {
                            posEuc = -1;
                            chkfault--;
                        }

                    }
                    else if (cur == 0x8F)
                    {
                        if (nn != 0 && (0xA1 <= next && next <= 0xFE && 0xA1 <= nn && nn <= 0xFE))
                        {
                            posEuc += 3;
                            euccnt += 3;
                        }
                        else
                        {
                            posEuc = -1;
                            chkfault--;
                        }
                    }
                    else if (0xA1 <= cur && cur <= 0xFF)
                    {
                        if (next != 0 && (0xA1 <= next && next <= 0xFE))
                        {
                            posEuc += 2;
                            euccnt += 2;
                        }
                        else
                        {
                            posEuc = -1;
                            chkfault--;
                        }
                    }
                    else
                    {
                        posEuc = -1;
                        chkfault--;
                    }
                }


                // Once a non-ASCII byte has been seen and two checkers have failed, the survivor
                // wins in the order UTF-8, Shift_JIS, EUC. For E3 81 82, UTF-8 accepts all three
                // bytes, Shift_JIS accepts E3 81, and EUC fails on trail 81. Shift_JIS then finds
                // 82 with no trail byte and fails, chkfault drops to 1, and UTF8 is returned.
                if (type != EncodeType.Ascii && chkfault <= 1)
                {
                    //一定回数チェッカーが座標と一致しなかった場合
                    if (0 <= posUtf8) return EncodeType.UTF8;
                    if (0 <= posSjis) return EncodeType.ShiftJIS;
                    if (0 <= posEuc) return EncodeType.EUC;

                    // These lines are reached only when all checkers still on fail in the same
                    // step. For example, with 81 20 UTF-8, Shift_JIS and EUC all reject 81. The
                    // larger count wins, and with all counts 0 type stays Unkown.
                    if (utf7cnt > 0) type = EncodeType.UTF7;
                    if (utf8cnt > utf7cnt) type = EncodeType.UTF8;
                    if (sjiscnt > utf8cnt && sjiscnt > utf7cnt) type = EncodeType.ShiftJIS;
                    if (euccnt > sjiscnt && euccnt > utf8cnt && euccnt > utf7cnt) type = EncodeType.EUC;

                    return type;

                }
            }


            //最後に残ったチェッカーが一つだったかでリターン（Asciiの場合ややこしくなるので除外）
            if (type == EncodeType.Ascii && 0 <= posUtf7 && 0 < utf7cnt) return EncodeType.UTF7;
            // UTF-8 wins when it was never rejected and holds at least one multibyte sequence.
            // Pure ASCII leaves every count at 0, fails each test below and ends as Ascii.
            if (0 <= posUtf8 && 0 < utf8cnt) return EncodeType.UTF8;
            // When counts tie, SJIS beats EUC, because EUC, checked first, needs a strictly larger
            // count than both SJIS and UTF-8.
            if (0 <= posEuc && sjiscnt < euccnt && utf8cnt < euccnt) return EncodeType.EUC;
            // Shift_JIS needs its checker still on and strictly more counted bytes than UTF-8.
            if (0 <= posSjis && utf8cnt < sjiscnt) return EncodeType.ShiftJIS;
            return Encode.EncodeType.Ascii;
        }

    }

}
