using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ini032818.Tests
{
    /// <summary>
    /// Starts the built program with mono on a parameter file, as its user does, and reads what it
    /// leaves in the base folder.
    /// </summary>
    public class TicketTests
    {
        const string Uuid = "5FB2822E-396D-4725-8521-CDC4BDD20CCF";
        const string Sello = "MIIGHzCCBAegAwIBAgIUMDAwMDEwMDAwMDA1MDQ0NjUwMjgwDQYJKoZIhvcNAQELBQAwggGEMSAwHgYDVQQDDBdBVVRPUklEQUQ";
        static readonly string Programa = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ini032818.exe");

        static string[] Encabezado()
        {
            return new[] { "Ticket", "www.ejemplo.mx", "F-100", "A-200", Uuid, "Comercial Ejemplo SA de CV", "CEJ010101AB1",
                "Publico en General", "XAXX010101000", "CIENTO DIECISEIS PESOS 00/100 M.N.", "Monterrey NL", "\"2026-12-13T10:00:00\"",
                "\"00001000000504465028\"", "\"00001000000403258748\"", "\"2026-12-13T10:00:05\"", "601 General de Ley", "01 Efectivo",
                "Contado", "||1.1|" + Uuid + "|", Sello, Sello, "?re=CEJ010101AB1&rr=XAXX010101000&tt=116.00&id=" + Uuid,
                "100.00", "0.00", "0.00", "16.00", "116.00", "Representacion impresa de un CFDI" };
        }

        /// <summary>
        /// Writes the header, the detail and the parameter file into a new base folder; returns the folder.
        /// </summary>
        static string Prepara(string[] encabezado, string detalle)
        {
            string carpeta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(carpeta);
            File.WriteAllText(carpeta + "encabezado.csv", string.Join(",", encabezado) + "\r\n");
            File.WriteAllText(carpeta + "detalle.csv", detalle);
            File.WriteAllText(carpeta + "params.txt", carpeta + "\r\nerrores.log\r\nencabezado.csv\r\ndetalle.csv\r\n");
            return carpeta;
        }

        /// <summary>
        /// True when the program ended by itself within the time; otherwise its window stayed open
        /// and the process is ended here.
        /// </summary>
        static bool Ejecuta(string parametros, int segundos)
        {
            ProcessStartInfo inicio = new ProcessStartInfo("mono", "\"" + Programa + "\" \"" + parametros + "\"");
            inicio.UseShellExecute = false;
            using (Process proceso = Process.Start(inicio))
            {
                if (proceso.WaitForExit(segundos * 1000))
                    return true;
                proceso.Kill();
                proceso.WaitForExit();
                return false;
            }
        }

        /// <summary>
        /// Runs on the header and detail given: the window must stay open, the log must hold the
        /// message and no receipt may be written.
        /// </summary>
        static void Rechaza(string[] encabezado, string detalle, string mensaje)
        {
            string carpeta = Prepara(encabezado, detalle);
            Assert.False(Ejecuta(carpeta + "params.txt", 10));
            Assert.Contains(mensaje, File.ReadAllText(carpeta + "errores.log"));
            Assert.False(File.Exists(carpeta + "ticket.txt"));
        }

        [Fact]
        public void ImprimeElRecibo()
        {
            string carpeta = Prepara(Encabezado(), "2,Refresco de cola 600 ml,40.00\n12345,Galletas surtidas con chocolate y nuez,60.00\n");

            Assert.True(Ejecuta(carpeta + "params.txt", 60));
            Assert.False(File.Exists(carpeta + "errores.log"));
            string[] lineas = File.ReadAllLines(carpeta + "ticket.txt");
            Assert.Equal("                FACTURA", lineas[0]);
            Assert.Equal("Descripción                      Importe", lineas[10]);
            Assert.Contains("2 Refresco de cola 600 ml          40.00", lineas);
            int articulo = Array.IndexOf(lineas, "12345 Galletas surtidas con ch");
            Assert.Equal("ocolat                             60.00", lineas[articulo + 1]);
            Assert.Contains("                      Total $:    116.00", lineas);
            Assert.Equal(Uuid, lineas[Array.IndexOf(lineas, "Folio Fiscal:") + 1]);
            int sello = Array.IndexOf(lineas, "Sello Original del SAT:");
            Assert.Equal(new[] { Sello.Substring(0, 40), Sello.Substring(40, 40), Sello.Substring(80) }, new[] { lineas[sello + 1], lineas[sello + 2], lineas[sello + 3] });

            // No QR text: the receipt is printed without the QR code.
            string[] encabezado = Encabezado();
            encabezado[21] = "";
            carpeta = Prepara(encabezado, "1,Agua,10.00\n");
            Assert.True(Ejecuta(carpeta + "params.txt", 60));
            Assert.False(File.Exists(carpeta + "errores.log"));
            Assert.True(File.Exists(carpeta + "ticket.txt"));
        }

        [Fact]
        public void RechazaLaEntradaIncorrecta()
        {
            // A parameter file that does not exist: the log beside the executable.
            string logPrograma = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logFile.txt");
            File.Delete(logPrograma);
            Assert.False(Ejecuta(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), 10));
            Assert.Contains("no es válida", File.ReadAllText(logPrograma));

            // An empty header field, a header short of its last field, and a subtotal that is no number.
            string[] encabezado = Encabezado();
            encabezado[2] = "";
            Rechaza(encabezado, "1,Agua,10.00\n", "El folio del sistema no puede quedar vacío.");
            encabezado = Encabezado();
            Array.Resize(ref encabezado, 27);
            Rechaza(encabezado, "1,Agua,10.00\n", "Parámetros Encabezado. Número de parámetros incorrectos");
            encabezado = Encabezado();
            encabezado[22] = "cien";
            Rechaza(encabezado, "1,Agua,10.00\n", "El subtotal debe de ser numérico.");

            // An item without a description, and a quantity that is no number.
            Rechaza(Encabezado(), "1,Agua,10.00\n1,,5.00\n", "La descripción del artículo no puede quedar vacía.");
            Rechaza(Encabezado(), "dos,Agua,10.00\n", "La cantidad de artiículo debe de ser numérica.");

            // A printer that does not exist: the print fails and ImprimeTicketsGrafico logs it.
            encabezado = Encabezado();
            encabezado[0] = "NoExiste";
            string carpeta = Prepara(encabezado, "1,Agua,10.00\n");
            Assert.False(Ejecuta(carpeta + "params.txt", 10));
            Assert.True(File.Exists(carpeta + "errores.log"));
        }
    }
}
