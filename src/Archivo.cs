using System;
using System.IO;

namespace ini032818
{
    class Archivo
    {
        public bool ExisteArchivo(string archivo)
        {
            return File.Exists(archivo);
        }

        /// <summary>
        /// Opens the file for overwrite, so each call replaces the previous message instead of
        /// appending to it.
        /// </summary>
        public void CreaLog(string fileName, string mensaje)
        {
            mensaje = string.Format(DateTime.Now.ToString() + ":" + mensaje);
            using (StreamWriter w = new StreamWriter(fileName))
            {
                w.Write(mensaje.ToString());
            }
        }
    }
}
