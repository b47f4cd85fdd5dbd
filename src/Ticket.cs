/*
 * Runs one invoice print when the form loads. It reads a parameter file named by the first
 * command-line argument, then two CSV files: a header and item rows. It validates every field and
 * lays the receipt out through Configuracion. imprimirFactura walks a chain of checks in which the
 * first failure is logged and ends the run. Messages go to logFile.txt beside the executable
 * through CreaLog until the log name from the parameters is known, and through configuracion.oLog
 * after that. On a successful print the form closes, which ends the program.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Windows.Forms;
using Gisa;

namespace ini032818
{
    public partial class Ticket : Form
    {
        /// <summary>
        /// InitializeComponent hooks Ticket_Load, which runs the whole print job.
        /// </summary>
        public Ticket()
        {
            InitializeComponent();
        }

        private void imprimirFactura()
        {
            string[] lineas, argumentos;
            string rutaLog;
            string mensajeLog = "";
            string rutaParametros;
            string sParametros, sEncabezado, sDetalle;
            // A new Configuracion is set to 40 characters per line; the column widths chosen
            // further down rely on that.
            Configuracion configuracion = new Configuracion();
            DataTable dtEncabezado;
            DataTable dtDetalle;
            Csv _csv = new Csv();
            double _subTotal, _ieps1, _ieps2, _iva;
            double _total = 0;
            string _impresora, _paginaWeb, _folio, _numFactura, _UUID, _emisorRazonSocial, _emisorRFC, _receptorRazonSocial, _receptorRFC, _cantidadLetra, _lugarExpedicion, _fechaHoraExpedicion, _NumSerieCertCSD, _NumSerieCertSAT, _FechaHoraCertificacion, _RegimenFiscal, _Formapago, _Condiciones, _CadenaOriginalCompSAT, _SelloCFDI, _SelloSAT, _Leyenda;
            string _cadenaQR = "";

            argumentos = Environment.GetCommandLineArgs();

            // With no argument the path is empty, so ValidaRuta refuses it below.
            rutaParametros = argumentos.Length > 1 ? argumentos[1] : "";
            MensajeEstatus("Revisando archivo de parámetros");
            if (!ValidaRuta(rutaParametros, ref mensajeLog))
            {
                CreaLog(configuracion.sLog_ruta, mensajeLog);
            }
            else
            {

                sParametros = File.ReadAllText(rutaParametros);
                // Splitting on '\r' means that, in CRLF text, every line after the first starts
                // with '\n', which Trim removes. Four lines are needed: working folder, log file
                // name, header CSV name and detail CSV name; further lines are ignored.
                lineas = sParametros.Split('\r');
                if (lineas.Length < 4)
                {
                    mensajeLog = "Parámetros. Número de parámetros incorrectos";
                    CreaLog(configuracion.sLog_ruta, mensajeLog);
                }
                else
                {
                    configuracion.sRuta = lineas[0].Trim();
                    // Drops the last character of the first line, expecting a trailing separator:
                    // "C:\datos\" gives "C:\datos". The first line must hold at least one
                    // character, or Remove throws.
                    string directorio = configuracion.sRuta.Remove(configuracion.sRuta.Length - 1);
                    rutaLog = lineas[1].Trim();
                    sEncabezado = lineas[2].Trim();
                    sDetalle = lineas[3].Trim();
                    // Tests the trimmed value, so a line holding only a newline counts as empty.
                    // The same holds for the two checks below.
                    if (string.IsNullOrEmpty(rutaLog))
                        CreaLog(configuracion.sLog_ruta, "La ruta del archivo de Log no puede quedar vacía");
                    else
                    {
                        // From here on, messages go to the log named in the parameters, inside
                        // directorio.
                        configuracion.oLog.NombreArchivo = directorio + "\\" + rutaLog;
                        if (string.IsNullOrEmpty(sEncabezado))
                        {
                            configuracion.oLog.AgregaLog("La ruta del archivo del encabezado no puede quedar vacía", false);
                        }
                        else if (string.IsNullOrEmpty(sDetalle))
                        {
                            configuracion.oLog.AgregaLog("La ruta del archivo del detalle no puede quedar vacía", false);
                        }
                        else if (!ValidaRuta(directorio + "\\" + sEncabezado, ref mensajeLog))
                        {
                            configuracion.oLog.AgregaLog(mensajeLog, false);
                        }
                        else if (!ValidaRuta(directorio + "\\" + sDetalle, ref mensajeLog))
                        {
                            configuracion.oLog.AgregaLog(mensajeLog, false);
                        }
                        else
                        {
                            MensajeEstatus("Revisando archivo de encabezado");
                            // The same Csv object is pointed at the header file here and reused
                            // later for the detail file by setting both properties again.
                            _csv.CurrentPath = directorio;
                            _csv.ArchivoCSVEntrada = sEncabezado;
                            dtEncabezado = _csv.ObtieneDatosCsv();
                            if (dtEncabezado.Rows.Count < 1)
                            {
                                mensajeLog = "Parámetros Encabezado. No cuenta con registros";
                                configuracion.oLog.AgregaLog(mensajeLog, false);
                            }
                            else if (dtEncabezado.Columns.Count < 28)
                            {
                                mensajeLog = "Parámetros Encabezado. Número de parámetros incorrectos";
                                configuracion.oLog.AgregaLog(mensajeLog, false);
                            }
                            else
                            {
                                DataRow dr = dtEncabezado.Rows[0]; //Obtiene el primer renglón
                                _impresora = dr[0].ToString().Trim();
                                _paginaWeb = dr[1].ToString().Trim();
                                _folio = dr[2].ToString().Trim();
                                _numFactura = dr[3].ToString().Trim();
                                _UUID = dr[4].ToString().Trim();
                                _emisorRazonSocial = dr[5].ToString().Trim();
                                _emisorRFC = dr[6].ToString().Trim();
                                _receptorRazonSocial = dr[7].ToString().Trim();
                                _receptorRFC = dr[8].ToString().Trim();
                                _cantidadLetra = dr[9].ToString().Trim();
                                _lugarExpedicion = dr[10].ToString().Trim();
                                // Double quotes are removed only from the two dates and the two
                                // certificate numbers; other fields keep theirs.
                                _fechaHoraExpedicion = dr[11].ToString().Replace("\"", "").Trim();
                                _NumSerieCertCSD = dr[12].ToString().Trim().Replace("\"", "");
                                _NumSerieCertSAT = dr[13].ToString().Trim().Replace("\"", "");
                                _FechaHoraCertificacion = dr[14].ToString().Replace("\"", "").Trim();
                                _RegimenFiscal = dr[15].ToString().Trim();
                                _Formapago = dr[16].ToString().Trim();
                                _Condiciones = dr[17].ToString().Trim();
                                _CadenaOriginalCompSAT = dr[18].ToString().Trim();
                                _SelloCFDI = dr[19].ToString().Trim();
                                _SelloSAT = dr[20].ToString().Trim();
                                _cadenaQR = dr[21].ToString().Trim();
                                // The QR content and printer name are handed to configuracion
                                // before validation; they are only used if printing is reached.
                                configuracion.sQR = _cadenaQR;
                                configuracion.impresora = _impresora;
                                // Amounts that do not parse become NaN. They are reported by the
                                // numeric checks, which come after all the text fields.
                                _subTotal = ConvierteNumero(dr[22].ToString().Trim());
                                _ieps1 = ConvierteNumero(dr[23].ToString().Trim());
                                _ieps2 = ConvierteNumero(dr[24].ToString().Trim());
                                _iva = ConvierteNumero(dr[25].ToString().Trim());
                                _total = ConvierteNumero(dr[26].ToString().Trim());
                                _Leyenda = dr[27].ToString().Trim();

                                // Fields are checked in a fixed order, and only the first empty
                                // one is logged before the run ends.
                                if (string.IsNullOrEmpty(_paginaWeb))
                                {
                                    configuracion.oLog.AgregaLog("El nombre de la página web no puede quedar vacío.", false);
                                }
                                else if (string.IsNullOrEmpty(_folio))
                                {
                                    configuracion.oLog.AgregaLog("El folio del sistema no puede quedar vacío.", false);
                                }
                                else if (string.IsNullOrEmpty(_numFactura))
                                {
                                    configuracion.oLog.AgregaLog("El número de factura no puede quedar vacío.", false);
                                }
                                else if (string.IsNullOrEmpty(_UUID))
                                {
                                    configuracion.oLog.AgregaLog("El folio fiscal (UUID) no puede quedar vacío.", false);
                                }
                                else if (string.IsNullOrEmpty(_emisorRazonSocial))
                                {
                                    configuracion.oLog.AgregaLog("El folio fiscal del emisor no puede quedar vacío.", false);
                                }
                                else if (string.IsNullOrEmpty(_emisorRFC))
                                {
                                    configuracion.oLog.AgregaLog("El RFC del emisor no puede quedar vacío.", false);
                                }
                                else if (string.IsNullOrEmpty(_receptorRazonSocial))
                                {
                                    configuracion.oLog.AgregaLog("El folio fiscal del receptor no puede quedar vacío.", false);
                                }
                                else if (string.IsNullOrEmpty(_receptorRFC))
                                {
                                    configuracion.oLog.AgregaLog("El RFC del receptor no puede quedar vacío.", false);
                                }
                                else if (string.IsNullOrEmpty(_cantidadLetra))
                                {
                                    configuracion.oLog.AgregaLog("La cantidad con letra no puede quedar vacía.", false);
                                }
                                else if (string.IsNullOrEmpty(_lugarExpedicion))
                                {
                                    configuracion.oLog.AgregaLog("El lugar de expedición no puede quedar vacío.", false);
                                }
                                else if (string.IsNullOrEmpty(_fechaHoraExpedicion))
                                {
                                    configuracion.oLog.AgregaLog("La fecha y hora de expedición no puede quedar vacía.", false);
                                }
                                else if (string.IsNullOrEmpty(_NumSerieCertCSD))
                                {
                                    configuracion.oLog.AgregaLog("El número de serie del certificado del CSD no puede quedar vacío.", false);
                                }
                                else if (string.IsNullOrEmpty(_NumSerieCertSAT))
                                {
                                    configuracion.oLog.AgregaLog("El número de serie del certificado del SAT no puede quedar vacío.", false);
                                }
                                else if (string.IsNullOrEmpty(_FechaHoraCertificacion))
                                {
                                    configuracion.oLog.AgregaLog("La fecha y hora de certificación no puede quedar vacía.", false);
                                }
                                else if (string.IsNullOrEmpty(_RegimenFiscal))
                                {
                                    configuracion.oLog.AgregaLog("El regimen fiscal no puede quedar vacío.", false);
                                }
                                else if (string.IsNullOrEmpty(_Formapago))
                                {
                                    configuracion.oLog.AgregaLog("La forma de pago no puede quedar vacío.", false);
                                }
                                else if (string.IsNullOrEmpty(_CadenaOriginalCompSAT))
                                {
                                    configuracion.oLog.AgregaLog("La cadena original del complemento del SAT no puede quedar vacía.", false);
                                }
                                else if (string.IsNullOrEmpty(_SelloCFDI))
                                {
                                    configuracion.oLog.AgregaLog("El sello original del CFDI no puede quedar vacío.", false);
                                }
                                else if (string.IsNullOrEmpty(_SelloSAT))
                                {
                                    configuracion.oLog.AgregaLog("El sello original del SAT no puede quedar vacío.", false);
                                }
                                else if (string.IsNullOrEmpty(_Condiciones))
                                {
                                    configuracion.oLog.AgregaLog("Las condiciones no puede quedar vacías.", false);
                                }
                                else if (string.IsNullOrEmpty(_Leyenda))
                                {
                                    configuracion.oLog.AgregaLog("La leyenda no puede quedar vacía.", false);
                                }
                                else if (Double.IsNaN(_subTotal))
                                {
                                    configuracion.oLog.AgregaLog("El subtotal debe de ser numérico.", false);
                                }
                                else if (Double.IsNaN(_ieps1))
                                {
                                    configuracion.oLog.AgregaLog("El IEPS1 debe de ser numérico.", false);
                                }
                                else if (Double.IsNaN(_ieps2))
                                {
                                    configuracion.oLog.AgregaLog("El IEPS2 debe de ser numérico.", false);
                                }
                                else if (Double.IsNaN(_iva))
                                {
                                    configuracion.oLog.AgregaLog("El IVA debe de ser numérico.", false);
                                }
                                else if (Double.IsNaN(_total))
                                {
                                    configuracion.oLog.AgregaLog("El importe total debe de ser numérico.", false);
                                }
                                else
                                {
                                    MensajeEstatus("Revisando archivo de detalle");
                                    _csv.CurrentPath = directorio;
                                    _csv.ArchivoCSVEntrada = sDetalle;
                                    // Detail columns: 0 is the quantity, 1 the description and 2
                                    // the amount; any further columns are ignored.
                                    dtDetalle = _csv.ObtieneDatosCsv();
                                    if (dtDetalle.Rows.Count < 1)
                                    {
                                        mensajeLog = "Parámetros Detalle. No cuenta con registros";
                                        configuracion.oLog.AgregaLog(mensajeLog, false);
                                    }
                                    else if (dtDetalle.Columns.Count < 3)
                                    {
                                        mensajeLog = "Parámetros Detalle. Número de parámetros incorrectos";
                                        configuracion.oLog.AgregaLog(mensajeLog, false);
                                    }
                                    else
                                    {
                                        // All detail rows are checked before anything is laid out,
                                        // so no partial receipt is built.
                                        foreach (DataRow item in dtDetalle.Rows)
                                        {
                                            // A single bad row stops the run with nothing printed;
                                            // return skips all the layout and printing that
                                            // follows.
                                            if (Double.IsNaN(ConvierteNumero(item[0].ToString().Trim())))
                                            {
                                                configuracion.oLog.AgregaLog("La cantidad de artiículo debe de ser numérica.", false);
                                                return;
                                            }
                                            if (Double.IsNaN(ConvierteNumero(item[2].ToString().Trim())))
                                            {
                                                configuracion.oLog.AgregaLog("La cantidad de artiículo debe de ser numérica.", false);
                                                return;
                                            }
                                            if (string.IsNullOrEmpty(item[1].ToString().Trim()))
                                            {
                                                configuracion.oLog.AgregaLog("La descripción del artículo no puede quedar vacía.", false);
                                                return;
                                            }
                                        }
                                        MensajeEstatus("Creando ticket");

                                        // The heading row uses 27 + 13 characters, so "Importe"
                                        // sits right-aligned in the last 13. Items then use 30 +
                                        // 10, matching the 10-character amount in AgregaArticulo.
                                        configuracion.TotalColumna = configuracion.TotalCaracteres - 13;
                                        //Se agrega el encabezado
                                        configuracion.AgregaEncabezado("FACTURA", _paginaWeb, _folio, _emisorRazonSocial, _emisorRFC, _receptorRazonSocial, _receptorRFC);
                                        configuracion.AgregaDosColumnas("Descripción", "Importe", true, false);
                                        configuracion.TotalColumna = configuracion.TotalCaracteres - 10;

                                        //Detalle de la factura
                                        foreach (DataRow item in dtDetalle.Rows)
                                        {
                                            // Each value here already parsed in ConvierteNumero
                                            // with the same culture, so these conversions get the
                                            // same numbers.
                                            configuracion.AgregaArticulo(Convert.ToDouble(item[0].ToString().Trim()), item[1].ToString().Trim(), Convert.ToDouble(item[2].ToString().Trim()));
                                        }

                                        //Se agregan los conceptos e importes
                                        configuracion.AgregaTotal("Subtotal $:", _subTotal);
                                        configuracion.AgregaTotal("IEPS1 $:", _ieps1);
                                        configuracion.AgregaTotal("IEPS2 $:", _ieps2);
                                        configuracion.AgregaTotal("IVA $:", _iva);
                                        configuracion.AgregaTotal("Total $:", _total);
                                        configuracion.AgregaRenglon("Son: ");
                                        configuracion.AgregaRenglon(_cantidadLetra);
                                        //Se agrega el pie de factura
                                        configuracion.AgregaPie(_numFactura, _UUID, _lugarExpedicion, _fechaHoraExpedicion, _NumSerieCertCSD, _NumSerieCertSAT, _FechaHoraCertificacion, _RegimenFiscal, _Formapago, _Condiciones, _CadenaOriginalCompSAT, _SelloCFDI, _SelloSAT, _Leyenda);

                                        MensajeEstatus("Imprimiendo ticket");
                                        //Se imprime el ticket
                                        // Closing the form ends Application.Run, which also ends
                                        // the program; a failed print leaves it open.
                                        if (configuracion.ImprimeTicketsGrafico(1, _impresora))
                                            this.Close();
                                    }

                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts as Convert.ToDouble does, but text that is not a number gives NaN, which the
        /// numeric checks then report.
        /// </summary>
        public static double ConvierteNumero(string sTexto)
        {
            double numero;
            // TryParse uses the current culture, so decimal and group separators follow the
            // machine's settings.
            return Double.TryParse(sTexto, out numero) ? numero : Double.NaN;
        }

        public void MensajeEstatus(string sMensaje)
        {
            Console.WriteLine(sMensaje);
        }

        /// <summary>
        /// File.Exists is false for an empty path, a missing file or a folder. sError is written
        /// only on failure and keeps its earlier value otherwise.
        /// </summary>
        public static bool ValidaRuta(string sRuta, ref string sError)
        {
            if (!File.Exists(sRuta))
            {
                sError = string.Format("La ruta del archivo {0} no es válida", sRuta);
                return false;
            }
            else return true;
        }

        /// <summary>
        /// Overwrites the file with a single timestamped message that ends in a carriage return.
        /// </summary>
        public static void CreaLog(string sFileName, string sMensaje)
        {
            DateTime fecha;
            fecha = DateTime.Now;
            // The timestamp uses DateTime's default format for the current culture.
            sMensaje = sMensaje + string.Format(" ({0})", fecha) + "\r";
            sFileName = sFileName.Trim();
            File.WriteAllText(sFileName, sMensaje);
        }

        /// <summary>
        /// The job runs inside Load, before the form is shown; on success Close is called from
        /// within it.
        /// </summary>
        private void Ticket_Load(object sender, EventArgs e)
        {
            imprimirFactura();
        }
    }
}
