/*
 * Conversion helpers: string parsing into any type with a static TryParse, found by reflection;
 * enum parsing by member name; numeric conversion through exact unboxing; bit-mask tests; and
 * array-to-string formatting. Value<T> and CanIParse<T> log failures through cLog.Warning and
 * return default or false instead of throwing.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.Diagnostics;

namespace Hosting
{
    static class cConvertType
    {
        public static T Value<T>(string str)
        {
            try
            {
                Type type = typeof(T);

                // A string target needs no parsing: the input comes back as it is, and null stays
                // null.
                if (typeof(string) == type) return (T)System.Convert.ChangeType(str, type);

                if (type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                {
                    // For a nullable target, null input yields null; otherwise parsing targets the
                    // underlying type, so int? uses int.TryParse.
                    if (null == str) return default(T);

                    type = new NullableConverter(type).UnderlyingType;
                }


                // Looks up a public static TryParse(string, out X); the out parameter is matched
                // as a by-ref type.
                Type[] aParameterTypes = { typeof(String), type.MakeByRefType() };
                MethodInfo TryParse = type.GetMethod("TryParse", aParameterTypes);

                if (null == TryParse) throw new InvalidOperationException(String.Format("A methon named 'TryParse' does not exist for the '{0}' Type.", type.FullName));

                Object[] aArguments = { str, null };

                // Invoke writes the out value back into aArguments[1]. Value<int>("42") returns
                // 42, while Value<int>("4x") makes TryParse return false, throws, logs and yields
                // 0.
                if ((bool)TryParse.Invoke(typeof(T), aArguments) == false) throw new InvalidCastException();

                return (T)aArguments[1];
            }
            catch (Exception ex)
            {
                cLog.Warning(ex.ToString());
            }

            return default(T);
        }

        public static bool TryParseEnum<T>(string valueToParse, out T returnValue)
        {
            returnValue = default(T);
            // IsDefined with a string matches member names only, and case-sensitively, so "9" or a
            // lower-case name returns false with default(T).
            if (Enum.IsDefined(typeof(T), valueToParse))
            {
                TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
                returnValue = (T)converter.ConvertFromString(valueToParse);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Calls compile only in builds that define DEBUG. An L that is not an enum makes GetValues
        /// throw ArgumentException, which is swallowed.
        /// </summary>
        [Conditional("DEBUG")]
        public static void CheckBoundaries<L>(int nKeyCount)
        {
            try
            {
                L MinBound = (L)Enum.GetValues(typeof(L)).GetValue(0);
                MinBound.GetType();
                if (MinBound is Enum)
                {
                    int MaxBound = Enum.GetValues(typeof(L)).Length;
                }
            }
            catch (ArgumentException)
            {
            }
        }

        public static bool CanIParse<T>(object Num)
        {
            try
            {
                // This is an unboxing cast, so it succeeds only when Num holds exactly T: a boxed
                // int fails for long. A null Num fails, with a logged warning, for value types and
                // succeeds for reference types.
                T Test = (T)Num; return true;
            }
            catch (InvalidCastException)
            { }
            catch (Exception ex)
            {
                cLog.Warning(ex.ToString());
            }

            return false;
        }

        public static T ParserNumeric<T>(object Num)
        {
            // Tries each integer type by exact unboxing, then converts that value to T.
            // ParserNumeric<long>((object)5) fails byte, short and ushort, matches int and returns
            // 5L. Anything else, such as a boxed string "7", goes straight to ChangeType. An
            // out-of-range value, like -1 into uint, throws OverflowException to the caller.
            if (CanIParse<byte>(Num)) return (T)System.Convert.ChangeType((byte)Num, typeof(T));
            else if (CanIParse<short>(Num)) return (T)System.Convert.ChangeType((short)Num, typeof(T));
            else if (CanIParse<ushort>(Num)) return (T)System.Convert.ChangeType((ushort)Num, typeof(T));
            else if (CanIParse<int>(Num)) return (T)System.Convert.ChangeType((int)Num, typeof(T));
            else if (CanIParse<uint>(Num)) return (T)System.Convert.ChangeType((uint)Num, typeof(T));
            else if (CanIParse<long>(Num)) return (T)System.Convert.ChangeType((long)Num, typeof(T));
            else if (CanIParse<ulong>(Num)) return (T)System.Convert.ChangeType((ulong)Num, typeof(T));
            return (T)System.Convert.ChangeType(Num, typeof(T));
        }

        public static bool AnyOn(uint nType, uint wSuiteMask)
        {
            // True when the two share at least one bit: 0b0101 and 0b0100 give true, while 0b0101
            // and 0b1010 give false.
            return ((nType & wSuiteMask) == 0) ? false : true;
        }

        /// <summary>
        /// Determines whether all on in the specified n type.
        /// </summary>
        /// <param name="nType">Type of the n.</param>
        /// <param name="wSuiteMask">The w suite mask.</param>
        public static bool AllOn(uint nType, uint wSuiteMask)
        {
            // Checks that every bit of nType lies inside wSuiteMask, not the reverse. nType 0b0101
            // with mask 0b0111 is true, nType 0b0111 with mask 0b0101 is false, and nType 0 is
            // always true.
            return ((nType & wSuiteMask) == nType) ? true : false;
        }

        public static string[] ToStringArray<T>(T[] array)
        {
            string[] pArray = new string[array.Length];

            for (int i = 0; i < pArray.Length; ++i)
            {
                // A null element throws NullReferenceException; nothing is caught here.
                pArray[i] = array[i].ToString();
            }

            return pArray;
        }

        public static string ToString<T>(T[] array)
        {
            string sMessage = "";
            for (int index = 0; index < array.Length; ++index)
            {
                sMessage = sMessage + array[index].ToString();
                // The separator goes only between elements: {1, 2, 3} gives "1, 2, 3", and an
                // empty array gives an empty string.
                if (array.Length > (index + 1))
                    sMessage += ", ";
            }

            return sMessage;
        }
    }
}
