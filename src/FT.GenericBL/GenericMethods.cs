using System;

namespace FT.GenericBL
{
    public static class GenericMethods
    {
        /// <summary>
        /// One CSV field: quoted, with its quotes doubled, when it holds a comma, a quote or a line break
        /// </summary>
        public static string GetWriteableValue(object oValue)
        {
            string strValue = oValue == null || oValue == DBNull.Value ? string.Empty : Convert.ToString(oValue);
            if (strValue.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) >= 0)
            {
                strValue = "\"" + strValue.Replace("\"", "\"\"") + "\"";
            }
            return strValue;
        }
    }
}
