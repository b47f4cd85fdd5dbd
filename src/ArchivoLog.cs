using System;
using System.IO;

namespace ini032818
{
    class ArchivoLog
    {
        string _nombreArchivo;
        public string NombreArchivo
        {
            get { return _nombreArchivo; }
            set { _nombreArchivo = value; }
        }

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
            mensaje = DateTime.Now.ToString() + ":" + mensaje;
            using (StreamWriter w = new StreamWriter(fileName))
            {
                w.Write(mensaje);
            }
        }

        /// <summary>
        /// Writes the message to NombreArchivo, timestamped as CreaLog does; with agregar false the
        /// file holds this message alone, with true it is appended on a line of its own.
        /// </summary>
        public void AgregaLog(string mensaje, bool agregar)
        {
            using (StreamWriter w = new StreamWriter(NombreArchivo, agregar))
            {
                w.WriteLine(DateTime.Now.ToString() + ":" + mensaje);
            }
        }
    }
}
