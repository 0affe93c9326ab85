/*
 * Converts between Windows language identifiers, primary-language names and two- or three-letter
 * ISO codes. etPrimeLang holds primary language numbers under LANG_ names, and etPrimeLangISO
 * gives many of the same numbers ISO-code names, so the Convert overloads move between them by
 * plain numeric casts. MAKELANGID, PRIMARYLANGID and SUBLANGID pack and unpack the 16-bit
 * identifier. ConvertLanguage uses them to turn an identifier into a name without the LANG_
 * prefix, and a name back into an identifier. Parse failures are logged through cLog.Warning and
 * answered with null, 0, false or English.
 */
using System;


namespace Hosting
{
    class cLanguageIdentifier
    {
        /// <summary>
        /// Primary language numbers fit in the low 10 bits of an identifier. Several names share
        /// one value, such as LANG_SYSTEM_DEFAULT and LANG_BULGARIAN at 0x02, or LANG_BOSNIAN,
        /// LANG_CROATIAN and LANG_SERBIAN at 0x1a; for a shared value ToString returns just one of
        /// the names. The values have gaps: 0x30, 0x31 and 0x33 have no member, so IsDefined
        /// rejects them.
        /// </summary>
        internal enum etPrimeLang : UInt16
        {
            #region Primary Language
            /// <summary>
            /// Zero is a member, so ConvertLanguage(0) counts as defined and returns USER_DEFAULT.
            /// </summary>
            LANG_USER_DEFAULT = 0x0000,

            LANG_ARABIC = 0x01,
            /// <summary>
            /// An alias may name a member declared after it; this one takes the value 0x02 of
            /// LANG_BULGARIAN.
            /// </summary>
            LANG_SYSTEM_DEFAULT = LANG_BULGARIAN,
            LANG_BULGARIAN = 0x02,
            LANG_CATALAN = 0x03,
            LANG_CHINESE = LANG_CHINESE_SIMPLIFIED,
            LANG_CHINESE_SIMPLIFIED = 0x04,
            LANG_CZECH = 0x05,
            LANG_DANISH = 0x06,
            LANG_GERMAN = 0x07,
            LANG_GREEK = 0x08,
            LANG_ENGLISH = 0x09,
            LANG_SPANISH = 0x0a,
            LANG_FINNISH = 0x0b,
            LANG_FRENCH = 0x0c,
            LANG_HEBREW = 0x0d,
            LANG_HUNGARIAN = 0x0e,
            LANG_ICELANDIC = 0x0f,
            LANG_ITALIAN = 0x10,
            LANG_JAPANESE = 0x11,
            LANG_KOREAN = 0x12,
            LANG_DUTCH = 0x13,
            LANG_NORWEGIAN = 0x14,
            LANG_POLISH = 0x15,
            LANG_PORTUGUESE = 0x16,
            LANG_ROMANSH = 0x17,
            LANG_ROMANIAN = 0x18,
            LANG_RUSSIAN = 0x19,
            LANG_BOSNIAN = LANG_CROATIAN,
            LANG_CROATIAN = 0x1a,
            LANG_SERBIAN = LANG_CROATIAN,
            LANG_SLOVAK = 0x1b,
            LANG_ALBANIAN = 0x1c,
            LANG_SWEDISH = 0x1d,
            LANG_THAI = 0x1e,
            LANG_TURKISH = 0x1f,
            LANG_URDU = 0x20,
            LANG_INDONESIAN = 0x21,
            LANG_UKRAINIAN = 0x22,
            LANG_BELARUSIAN = 0x23,
            LANG_SLOVENIAN = 0x24,
            LANG_ESTONIAN = 0x25,
            LANG_LATVIAN = 0x26,
            LANG_LITHUANIAN = 0x27,
            LANG_TAJIK = 0x28,
            LANG_FARSI = 0x29,
            LANG_VIETNAMESE = 0x2a,
            LANG_ARMENIAN = 0x2b,
            LANG_AZERI = 0x2c,
            LANG_BASQUE = 0x2d,
            LANG_LOWER_SORBIAN = LANG_UPPER_SORBIAN,
            LANG_UPPER_SORBIAN = 0x2e,
            LANG_MACEDONIAN = 0x2f,
            LANG_TSWANA = 0x32,
            LANG_XHOSA = 0x34,
            LANG_ZULU = 0x35,
            LANG_AFRIKAANS = 0x36,
            LANG_GEORGIAN = 0x37,
            LANG_FAEROESE = 0x38,
            LANG_HINDI = 0x39,
            LANG_MALTESE = 0x3a,
            LANG_SAMI = 0x3b,
            LANG_IRISH = 0x3c,
            LANG_MALAY = 0x3e,
            LANG_KAZAK = 0x3f,
            LANG_KYRGYZ = 0x40,
            LANG_SWAHILI = 0x41,
            LANG_TURKMEN = 0x42,
            LANG_UZBEK = 0x43,
            LANG_TATAR = 0x44,
            LANG_BENGALI = 0x45,
            LANG_PUNJABI = 0x46,
            LANG_GUJARATI = 0x47,
            LANG_ORIYA = 0x48,
            LANG_TAMIL = 0x49,
            LANG_TELUGU = 0x4a,
            LANG_KANNADA = 0x4b,
            LANG_MALAYALAM = 0x4c,
            LANG_ASSAMESE = 0x4d,
            LANG_MARATHI = 0x4e,
            LANG_SANSKRIT = 0x4f,
            LANG_MONGOLIAN = 0x50,
            LANG_TIBETAN = 0x51,
            LANG_WELSH = 0x52,
            LANG_KHMER = 0x53,
            LANG_LAO = 0x54,
            LANG_GALICIAN = 0x56,
            LANG_KONKANI = 0x57,
            LANG_MANIPURI = 0x58,
            LANG_SINDHI = 0x59,
            LANG_SYRIAC = 0x5a,
            LANG_SINHALESE = 0x5b,
            LANG_INUKTITUT = 0x5d,
            LANG_AMHARIC = 0x5e,
            LANG_TAMAZIGHT = 0x5f,
            LANG_KASHMIRI = 0x60,
            LANG_NEPALI = 0x61,
            LANG_FRISIAN = 0x62,
            LANG_PASHTO = 0x63,
            LANG_FILIPINO = 0x64,
            LANG_DIVEHI = 0X65,
            LANG_HAUSA = 0x68,
            LANG_YORUBA = 0x6a,
            LANG_QUECHUA = 0x6b,
            LANG_SOTHO = 0x6c,
            LANG_BASHKIR = 0x6d,
            LANG_LUXEMBOURGISH = 0x6e,
            LANG_GREENLANDIC = 0x6f,
            LANG_IGBO = 0x70,
            LANG_TIGRIGNA = 0x73,
            LANG_YI = 0x78,
            LANG_MAPUDUNGUN = 0x7a,
            LANG_MOHAWK = 0x7c,
            LANG_BRETON = 0x7e,
            LANG_INVARIANT = 0x7f,
            LANG_UIGHUR = 0x80,
            LANG_MAORI = 0x81,
            LANG_OCCITAN = 0x82,
            LANG_CORSICAN = 0x83,
            LANG_ALSATIAN = 0x84,
            LANG_YAKUT = 0x85,
            LANG_KICHE = 0x86,
            LANG_KINYARWANDA = 0x87,
            LANG_WOLOF = 0x88,
            LANG_DARI = 0x8c,
            #endregion
        }

        /// <summary>
        /// Each member copies its number from an etPrimeLang member, so a value cast from one enum
        /// to the other keeps its language. The list is a subset: LANG_MANIPURI 0x58, LANG_SINDHI
        /// 0x59, LANG_KASHMIRI 0x60 and LANG_TIGRIGNA 0x73 have no ISO member. The leading
        /// underscore lets codes such as is and as, which are C# keywords, serve as names;
        /// Convert(string, ...) strips it before matching.
        /// </summary>
        internal enum etPrimeLangISO : UInt16
        {
            #region Primary Language
            _User_default_locale_language = (UInt16)etPrimeLang.LANG_USER_DEFAULT,

            _ar = (UInt16)etPrimeLang.LANG_ARABIC,
            /// <summary>
            /// LANG_SYSTEM_DEFAULT is an alias of LANG_BULGARIAN, so _bg is 0x02.
            /// </summary>
            _bg = (UInt16)etPrimeLang.LANG_SYSTEM_DEFAULT,
            _ca = (UInt16)etPrimeLang.LANG_CATALAN,
            _zh = (UInt16)etPrimeLang.LANG_CHINESE,
            _cs = (UInt16)etPrimeLang.LANG_CZECH,
            _da = (UInt16)etPrimeLang.LANG_DANISH,
            _de = (UInt16)etPrimeLang.LANG_GERMAN,
            _el = (UInt16)etPrimeLang.LANG_GREEK,
            _en = (UInt16)etPrimeLang.LANG_ENGLISH,
            _es = (UInt16)etPrimeLang.LANG_SPANISH,
            _fi = (UInt16)etPrimeLang.LANG_FINNISH,
            _fr = (UInt16)etPrimeLang.LANG_FRENCH,
            _he = (UInt16)etPrimeLang.LANG_HEBREW,
            _hu = (UInt16)etPrimeLang.LANG_HUNGARIAN,
            _is = (UInt16)etPrimeLang.LANG_ICELANDIC,
            _it = (UInt16)etPrimeLang.LANG_ITALIAN,
            _ja = (UInt16)etPrimeLang.LANG_JAPANESE,
            _ko = (UInt16)etPrimeLang.LANG_KOREAN,
            _nl = (UInt16)etPrimeLang.LANG_DUTCH,
            _no = (UInt16)etPrimeLang.LANG_NORWEGIAN,
            _pl = (UInt16)etPrimeLang.LANG_POLISH,
            _pt = (UInt16)etPrimeLang.LANG_PORTUGUESE,
            _rm = (UInt16)etPrimeLang.LANG_ROMANSH,
            _ro = (UInt16)etPrimeLang.LANG_ROMANIAN,
            _ru = (UInt16)etPrimeLang.LANG_RUSSIAN,
            _bs = (UInt16)etPrimeLang.LANG_BOSNIAN,
            _hr = (UInt16)etPrimeLang.LANG_CROATIAN,
            _sk = (UInt16)etPrimeLang.LANG_SLOVAK,
            _sq = (UInt16)etPrimeLang.LANG_ALBANIAN,
            _sv = (UInt16)etPrimeLang.LANG_SWEDISH,
            _th = (UInt16)etPrimeLang.LANG_THAI,
            _tr = (UInt16)etPrimeLang.LANG_TURKISH,
            _ur = (UInt16)etPrimeLang.LANG_URDU,
            _id = (UInt16)etPrimeLang.LANG_INDONESIAN,
            _uk = (UInt16)etPrimeLang.LANG_UKRAINIAN,
            _be = (UInt16)etPrimeLang.LANG_BELARUSIAN,
            _sl = (UInt16)etPrimeLang.LANG_SLOVENIAN,
            _et = (UInt16)etPrimeLang.LANG_ESTONIAN,
            _lv = (UInt16)etPrimeLang.LANG_LATVIAN,
            _lt = (UInt16)etPrimeLang.LANG_LITHUANIAN,
            _tg = (UInt16)etPrimeLang.LANG_TAJIK,
            _fa = (UInt16)etPrimeLang.LANG_FARSI,
            _vi = (UInt16)etPrimeLang.LANG_VIETNAMESE,
            _hy = (UInt16)etPrimeLang.LANG_ARMENIAN,
            _az = (UInt16)etPrimeLang.LANG_AZERI,
            _eu = (UInt16)etPrimeLang.LANG_BASQUE,
            /// <summary>
            /// _dsb and _hsb share 0x2e, as _bs and _hr share 0x1a, so ToString on either number
            /// names only one of the pair.
            /// </summary>
            _dsb = (UInt16)etPrimeLang.LANG_LOWER_SORBIAN,
            _hsb = (UInt16)etPrimeLang.LANG_UPPER_SORBIAN,
            _mk = (UInt16)etPrimeLang.LANG_MACEDONIAN,
            _tn = (UInt16)etPrimeLang.LANG_TSWANA,
            _xh = (UInt16)etPrimeLang.LANG_XHOSA,
            _zu = (UInt16)etPrimeLang.LANG_ZULU,
            _af = (UInt16)etPrimeLang.LANG_AFRIKAANS,
            _ka = (UInt16)etPrimeLang.LANG_GEORGIAN,
            _fo = (UInt16)etPrimeLang.LANG_FAEROESE,
            _hi = (UInt16)etPrimeLang.LANG_HINDI,
            _mt = (UInt16)etPrimeLang.LANG_MALTESE,
            _smn = (UInt16)etPrimeLang.LANG_SAMI,
            _ga = (UInt16)etPrimeLang.LANG_IRISH,
            _ms = (UInt16)etPrimeLang.LANG_MALAY,
            _kk = (UInt16)etPrimeLang.LANG_KAZAK,
            _ky = (UInt16)etPrimeLang.LANG_KYRGYZ,
            _sw = (UInt16)etPrimeLang.LANG_SWAHILI,
            _tk = (UInt16)etPrimeLang.LANG_TURKMEN,
            _uz = (UInt16)etPrimeLang.LANG_UZBEK,
            _tt = (UInt16)etPrimeLang.LANG_TATAR,
            _bn = (UInt16)etPrimeLang.LANG_BENGALI,
            _pa = (UInt16)etPrimeLang.LANG_PUNJABI,
            _gu = (UInt16)etPrimeLang.LANG_GUJARATI,
            _or = (UInt16)etPrimeLang.LANG_ORIYA,
            _ta = (UInt16)etPrimeLang.LANG_TAMIL,
            _te = (UInt16)etPrimeLang.LANG_TELUGU,
            _kn = (UInt16)etPrimeLang.LANG_KANNADA,
            _ml = (UInt16)etPrimeLang.LANG_MALAYALAM,
            _as = (UInt16)etPrimeLang.LANG_ASSAMESE,
            _mr = (UInt16)etPrimeLang.LANG_MARATHI,
            _sa = (UInt16)etPrimeLang.LANG_SANSKRIT,
            _mn = (UInt16)etPrimeLang.LANG_MONGOLIAN,
            _bo = (UInt16)etPrimeLang.LANG_TIBETAN,
            _cy = (UInt16)etPrimeLang.LANG_WELSH,
            _kh = (UInt16)etPrimeLang.LANG_KHMER,
            _lo = (UInt16)etPrimeLang.LANG_LAO,
            _gl = (UInt16)etPrimeLang.LANG_GALICIAN,
            _kok = (UInt16)etPrimeLang.LANG_KONKANI,
            _syr = (UInt16)etPrimeLang.LANG_SYRIAC,
            _si = (UInt16)etPrimeLang.LANG_SINHALESE,
            _iu = (UInt16)etPrimeLang.LANG_INUKTITUT,
            _am = (UInt16)etPrimeLang.LANG_AMHARIC,
            _tzm = (UInt16)etPrimeLang.LANG_TAMAZIGHT,
            _ne = (UInt16)etPrimeLang.LANG_NEPALI,
            _fy = (UInt16)etPrimeLang.LANG_FRISIAN,
            _ps = (UInt16)etPrimeLang.LANG_PASHTO,
            _fil = (UInt16)etPrimeLang.LANG_FILIPINO,
            _dv = (UInt16)etPrimeLang.LANG_DIVEHI,
            _ha = (UInt16)etPrimeLang.LANG_HAUSA,
            _yo = (UInt16)etPrimeLang.LANG_YORUBA,
            _quz = (UInt16)etPrimeLang.LANG_QUECHUA,
            _nso = (UInt16)etPrimeLang.LANG_SOTHO,
            _ba = (UInt16)etPrimeLang.LANG_BASHKIR,
            _lb = (UInt16)etPrimeLang.LANG_LUXEMBOURGISH,
            _kl = (UInt16)etPrimeLang.LANG_GREENLANDIC,
            _ig = (UInt16)etPrimeLang.LANG_IGBO,
            _ii = (UInt16)etPrimeLang.LANG_YI,
            _arn = (UInt16)etPrimeLang.LANG_MAPUDUNGUN,
            _moh = (UInt16)etPrimeLang.LANG_MOHAWK,
            _br = (UInt16)etPrimeLang.LANG_BRETON,
            _Invariant_locale_language = (UInt16)etPrimeLang.LANG_INVARIANT,
            _ug = (UInt16)etPrimeLang.LANG_UIGHUR,
            _mi = (UInt16)etPrimeLang.LANG_MAORI,
            _oc = (UInt16)etPrimeLang.LANG_OCCITAN,
            _co = (UInt16)etPrimeLang.LANG_CORSICAN,
            _gsw = (UInt16)etPrimeLang.LANG_ALSATIAN,
            _sah = (UInt16)etPrimeLang.LANG_YAKUT,
            _qut = (UInt16)etPrimeLang.LANG_KICHE,
            _rw = (UInt16)etPrimeLang.LANG_KINYARWANDA,
            _wo = (UInt16)etPrimeLang.LANG_WOLOF,
            _prs = (UInt16)etPrimeLang.LANG_DARI,
            #endregion
        }


        /// <summary>
        /// Prefix of every etPrimeLang name: it is stripped when a number becomes a name and
        /// prepended when a name is parsed back.
        /// </summary>
        internal const string sLanguageTag = "LANG" + "_";
        /// <summary>
        /// Sub-language used by ConvertLanguage(string); with it English (0x09) packs to 0x0409.
        /// </summary>
        const UInt16 nDefaultSubLangeIdendifier = 0x01;


        /// <summary>
        /// 'MAKELANGID' port from WindowsNT header.
        /// </summary>
        /// <param name="primary">The primary.</param>
        /// <param name="sub">The sub.</param>
        public static int MAKELANGID(int primary, int sub)
        {
            // The sub-language goes in bits 10 and up, the primary in bits 0 to 9:
            // MAKELANGID(0x09, 0x01) = (1 << 10) | 9 = 0x409. Each input is cast to ushort first,
            // so only its low 16 bits count, and a primary above 0x3ff spills into the
            // sub-language bits.
            return (((ushort)(sub)) << 10) | ((ushort)(primary));
        }

        /// <summary>
        /// 'PRIMARYLANGID' port from WindowsNT header.
        /// </summary>
        /// <param name="lcid">The LCID.</param>
        public static int PRIMARYLANGID(int lcid)
        {
            // Keeps the low 10 bits of the low 16: 0x0409 gives 0x09.
            return ((UInt16)lcid) & 0x3ff;
        }

        /// <summary>
        /// 'SUBLANGID' port from WindowsNT header.
        /// </summary>
        /// <param name="lcid">The LCID.</param>
        public static int SUBLANGID(int lcid)
        {
            // Drops the 10 primary bits from the low 16 bits: 0x0409 gives 0x01, and bits above 15
            // of lcid are ignored.
            return ((UInt16)lcid) >> 10;
        }


        /// <summary>
        /// Converts the specified numeric LCID language.
        /// </summary>
        /// <param name="nLocaleIdentifier">LCID language numeric value.</param>
        public static string ConvertLanguage(ushort nLocaleIdentifier)
        {
            // 0x0409 masks to 0x09, which is defined, so the result is ENGLISH once LANG_ is
            // removed. 0x0430 masks to 0x30, which has no member, so the method returns null. Only
            // the primary part matters, so 0x0809 also yields ENGLISH.
            try
            {
                // Convert numerized language.
                etPrimeLang _PrimeLanguage = (etPrimeLang)cLanguageIdentifier.PRIMARYLANGID(nLocaleIdentifier);

                // Verify if is valid.
                if (Enum.IsDefined(typeof(etPrimeLang), _PrimeLanguage) == true)
                {
                    // Convert enum into string.
                    return _PrimeLanguage.ToString().Replace(sLanguageTag, "");
                }
            }
            catch (Exception ex)
            {
                cLog.Warning(ex.ToString());
            }

            // null means the primary language has no etPrimeLang member; callers must handle it.
            return null;
        }

        /// <summary>
        /// Converts the specified language string.
        /// </summary>
        /// <param name="sLanguage">The language string.</param>
        public static ushort ConvertLanguage(string sLanguage)
        {
            // Names are upper-cased and trimmed, then prefixed with LANG_. So " german" becomes
            // LANG_GERMAN and packs to MAKELANGID(0x07, 1) = 0x407.
            try
            {
                if ((null != sLanguage) && (0 < sLanguage.Length))
                {
                    etPrimeLang _eType;
                    if (cConvertType.TryParseEnum<etPrimeLang>(sLanguageTag + sLanguage.ToUpper().Trim(), out _eType) == true)
                    {
                        return (ushort)cLanguageIdentifier.MAKELANGID((ushort)_eType, nDefaultSubLangeIdendifier);
                    }
                }
            }
            catch (Exception ex)
            {
                cLog.Warning(ex.ToString());
            }

            // 0 marks failure, whether the input was null, empty or unknown. Every successful
            // parse carries sub-language 0x01, so any match, even USER_DEFAULT, is at least 0x400.
            return 0;
        }

        /// <summary>
        /// Converts the language to extension.
        /// </summary>
        /// <param name="sLanguage">The language extension.</param>
        public static string ConvertLanguageToExtension(string sLanguage)
        {
            // The comparison ignores case, so English and ENGLISH both give INT. sLanguage must
            // not be null, because Equals is called on it directly, outside any try.
            if (sLanguage.Equals("ENGLISH", StringComparison.OrdinalIgnoreCase))
            {
                return "INT";
            }
            else if (sLanguage.Equals("PORTUGUESE", StringComparison.OrdinalIgnoreCase))
            {
                return "BRA";
            }
            else if (sLanguage.Equals("FRENCH", StringComparison.OrdinalIgnoreCase))
            {
                return "FRA";
            }
            else if (sLanguage.Equals("GERMAN", StringComparison.OrdinalIgnoreCase))
            {
                return "GER";
            }
            else if (sLanguage.Equals("ITALIAN", StringComparison.OrdinalIgnoreCase))
            {
                return "ITA";
            }
            else if (sLanguage.Equals("RUSSIAN", StringComparison.OrdinalIgnoreCase))
            {
                return "RUS";
            }
            else if (sLanguage.Equals("SPANISH", StringComparison.OrdinalIgnoreCase))
            {
                return "SPA";
            }

            // Every name not listed, Japanese for example, falls back to INT, the same as English.
            return "INT";
        }

        /// <summary>
        /// Converts Language from the Main Language.
        /// </summary>
        /// <param name="_Primelang">The _Primelang.</param>
        public static etPrimeLangISO Convert(etPrimeLang _Primelang)
        {
            try
            {
                // A plain numeric cast: LANG_GERMAN (0x07) becomes _de. A value with no ISO
                // member, such as LANG_KASHMIRI, comes back as an unnamed etPrimeLangISO whose
                // ToString is its number.
                return (etPrimeLangISO)_Primelang;
            }
            catch (Exception ex)
            {
                cLog.Warning(ex.ToString());
            }

            return (etPrimeLangISO._en);
        }

        /// <summary>
        /// Converts Language from the Main Language ISO.
        /// </summary>
        /// <param name="_PrimelangISO">The _PrimelangISO.</param>
        /// <param name="_PrimeLang">The _PrimeLang.</param>
        public static bool Convert(etPrimeLangISO _PrimelangISO, out etPrimeLang _PrimeLang)
        {
            try
            {
                // Every etPrimeLangISO member was built from an etPrimeLang value, so a named
                // input always lands on a defined etPrimeLang member; _de gives LANG_GERMAN.
                _PrimeLang = (etPrimeLang)_PrimelangISO;
                return true;
            }
            catch (Exception ex)
            {
                cLog.Warning(ex.ToString());
            }

            _PrimeLang = (etPrimeLang.LANG_ENGLISH);
            return false;
        }

        /// <summary>
        /// Converts Language from a string.
        /// </summary>
        /// <param name="sPrimelangISO">The s primelang ISO.</param>
        /// <param name="_PrimelangISO">The _PrimelangISO.</param>
        public static bool Convert(string sPrimelangISO, out etPrimeLangISO _PrimelangISO)
        {
            try
            {
                // Substring match where the longest code contained wins, so "fil" yields _fil and
                // not _fi; among codes of one length the lowest value wins. The long locale names
                // never match real codes. A null input is caught, and the result falls back to
                // _en.
                string sFound = "";
                _PrimelangISO = (etPrimeLangISO._en);
                // The match is case-sensitive. "de-DE" finds only de and returns _de, while
                // "DE-DE" finds nothing and returns false.
                foreach (etPrimeLangISO _PrimelangIn in Enum.GetValues(typeof(etPrimeLangISO)))
                {
                    // Convert enum into string.
                    string sIn = _PrimelangIn.ToString().Replace("_", "");

                    // Verify if is valid.
                    if (sPrimelangISO.Contains(sIn) == true && sFound.Length < sIn.Length)
                    {
                        _PrimelangISO = _PrimelangIn;
                        sFound = sIn;
                    }
                }
                if (0 < sFound.Length)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                cLog.Warning(ex.ToString());
            }

            // Reached on no match and on an exception, so the out value is _en whenever the method
            // returns false.
            _PrimelangISO = (etPrimeLangISO._en);

            return false;
        }
    }
}
