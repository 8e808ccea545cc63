using System;

namespace lifelineweb_addons
{
    public static class GdtUtils
    {
        /// <summary>
        /// Extrae el valor de un campo específico del contenido GDT.
        /// Busca la línea cuyo número de campo (4 caracteres desde la posición 3) coincide con fieldNumber y devuelve el texto desde la posición 7.
        /// </summary>
        public static string GetFieldValue(string gdtContent, string fieldNumber)
        {
            if (string.IsNullOrWhiteSpace(gdtContent) || string.IsNullOrWhiteSpace(fieldNumber))
                return null;

            // Splitting on both CR and LF and dropping empty entries accepts CRLF, LF or CR line
            // ends.
            var lines = gdtContent.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var line in lines)
            {
                // The field number is the four characters after a three-character prefix, and the
                // first matching line wins. A line of exactly seven characters yields "", and
                // shorter lines are skipped.
                if (line.Length >= 7 && line.Substring(3, 4) == fieldNumber)
                {
                    if (line.Length <= 7)
                        return string.Empty;

                    return line.Substring(7);
                }
            }
            return null;
        }
    }
}
