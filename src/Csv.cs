using System.Data;
using System.IO;

namespace Gisa
{
    /// <summary>
    /// Reads a comma-separated file into a DataTable: one row for each non-blank line, its fields
    /// kept as they are, quotes included, and as many columns as the widest line.
    /// </summary>
    public class Csv
    {
        string _currentPath;
        public string CurrentPath
        {
            get { return _currentPath; }
            set { _currentPath = value; }
        }
        string _archivoCSVEntrada;
        public string ArchivoCSVEntrada
        {
            get { return _archivoCSVEntrada; }
            set { _archivoCSVEntrada = value; }
        }

        /// <summary>
        /// No line is taken as a heading; an empty file gives a table with no rows.
        /// </summary>
        public DataTable ObtieneDatosCsv()
        {
            DataTable tabla = new DataTable();
            foreach (string renglon in File.ReadAllLines(Path.Combine(CurrentPath, ArchivoCSVEntrada)))
            {
                if (renglon.Trim().Length == 0)
                    continue;
                string[] campos = renglon.Split(',');
                while (tabla.Columns.Count < campos.Length)
                    tabla.Columns.Add();
                tabla.Rows.Add(campos);
            }
            return tabla;
        }
    }
}
