/*
 * Builds a receipt as an ordered list of text lines and prints it through System.Drawing printing,
 * with a QR code after the last line. Callers add lines through the Agrega methods, which pad,
 * center, wrap or split text into columns and append to _renglones. ImprimeTicketsGrafico then
 * writes those lines to a text file under sRuta, opens streamToPrint on it and starts the print
 * job. pd_PrintPage reads that stream line by line, underlines lines equal to an entry of
 * subrayados, and draws the QR code built from sQR by GeneraQRCode once the stream runs out.
 * Failures while printing or encoding are written through oLog.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Gisa;
using ThoughtWorks.QRCode.Codec;

namespace ini032818
{
    /// <summary>
    /// One instance holds one receipt: nothing removes entries from _renglones, so a new receipt
    /// needs a new object.
    /// </summary>
    class Configuracion
    {
        /// <summary>
        /// Nullable, so reading TotalCaracteres before a value is set throws
        /// InvalidOperationException from .Value; the constructor always sets it.
        /// </summary>
        private int? _totalCaracteres;
        public int TotalCaracteres
        {
            get { return _totalCaracteres.Value; }
            set { _totalCaracteres = value; }
        }
        /// <summary>
        /// Receipt lines in the order added. Entries are strings, except the '\r' chars added by
        /// AgregaSalto; printing converts each one with ToString.
        /// </summary>
        ArrayList _renglones = new ArrayList();
        string _nombreFuente;
        public string NombreFuente
        {
            get { return _nombreFuente; }
            set { _nombreFuente = value; }
        }
        int _tamanoFuente;
        public int TamanoFuente
        {
            get { return _tamanoFuente; }
            set { _tamanoFuente = value; }
        }
        /// <summary>
        /// Holds only a file name until ImprimeTicketsGrafico replaces it with its combination with
        /// sRuta before writing.
        /// </summary>
        private string _archivoTicket = "ticket.txt";
        /// <summary>
        /// Font used to measure and draw in pd_PrintPage, where it is disposed and recreated for
        /// each printed line; this first instance matches the default NombreFuente and
        /// TamanoFuente.
        /// </summary>
        Font printFont = new Font("Lucida Console", 7);
        int _anchoImagen;
        public int AnchoImagen
        {
            get { return _anchoImagen; }
            set { _anchoImagen = value; }
        }
        int _altoImagen;
        public int AltoImagen
        {
            get { return _altoImagen; }
            set { _altoImagen = value; }
        }
        string _tamanoTicket;
        public string TamanoTicket
        {
            get { return _tamanoTicket; }
            set { _tamanoTicket = value; }
        }
        /// <summary>
        /// Log file beside the executable; Ticket writes here through CreaLog while oLog has no
        /// file name yet.
        /// </summary>
        public string sLog_ruta = AppDomain.CurrentDomain.BaseDirectory + "\\logFile.txt";
        Image _imagenTicket;
        public Image ImagenTicket
        {
            get { return _imagenTicket; }
            set { _imagenTicket = value; }
        }
        /// <summary>
        /// _totalColumna backs TotalColumna. The numbered widths are the three columns of
        /// AgregaTresColumnas and add up to TotalCaracteres: 14 + 6 + 12 = 32, or 22 + 6 + 12 = 40.
        /// </summary>
        int _totalColumna;
        int _totalColumna1;
        int _totalColumna2;
        int _totalColumna3;
        public int TotalColumna
        {
            get { return _totalColumna; }
            set { _totalColumna = value; }
        }
        public string impresora;

        DateTime _horaInicial;
        public DateTime HoraInicial
        {
            get { return _horaInicial; }
            set { _horaInicial = value; }
        }
        DateTime _horaFinal;
        public DateTime HoraFinal
        {
            get { return _horaFinal; }
            set { _horaFinal = value; }
        }
        /// <summary>
        /// Set once the end of the stream has been reached and the QR code handled; see
        /// pd_PrintPage.
        /// </summary>
        private bool imprimioQR = false;
        /// <summary>
        /// Opened by ImprimeTicketsGrafico, read across all pages by pd_PrintPage, and closed in
        /// that method's finally block.
        /// </summary>
        StreamReader streamToPrint;
        public string sQR;
        public ArchivoLog oLog = new ArchivoLog();
        /// <summary>
        /// Folder where the ticket file is written. Path.Combine throws on null, so it must be set
        /// before ImprimeTicketsGrafico, or the print returns false.
        /// </summary>
        public string sRuta;
        /// <summary>
        /// Only lines equal to one of these strings, character for character, are printed
        /// underlined. AgregaPie adds each label as a line of its own, so the labels match.
        /// </summary>
        private string[] subrayados = new string[] { "Folio Fiscal:", "Lugar de Expedición:", "Fecha de Expedición:", "No. de Serie del Certificado del CSD:", "No. de Serie del Certificado del SAT:", "Fecha Hora Certificación:", "Régimen Fiscal:", "Forma de Pago:", "Condiciones:", "Cadena Original Complemento del SAT:", "Sello Original del CFDI:", "Sello Original del SAT:" };


        public Configuracion()
        {
            NombreFuente = "Lucida Console";
            TamanoFuente = 7;
            // _tamanoTicket has no initializer, so TamanoTicket is null here and the 40-character
            // widths below are the ones set. Assigning TamanoTicket afterwards does not change
            // them.
            if (TamanoTicket == "CH")
            {
                TotalCaracteres = 32;
                _totalColumna = 22;
                _totalColumna1 = 14;
                _totalColumna2 = 6;
                _totalColumna3 = 12;
            }
            else
            {
                // At 40 wide, _totalColumna starts at 30; Ticket later overwrites it through
                // TotalColumna for its heading and item rows.
                TotalCaracteres = 40;
                _totalColumna = 30;
                _totalColumna1 = 22;
                _totalColumna2 = 6;
                _totalColumna3 = 12;
            }
        }

        /// <summary>
        /// Adds the text as one line with no wrapping. Text wider than TotalCaracteres is split
        /// later by pd_PrintPage.
        /// </summary>
        public void AgregaRenglon(string texto)
        {
            texto = Codifica(texto);
            _renglones.Add(texto);
        }

        /// <summary>
        /// Cuts the text into pieces TotalCaracteres wide. With 40 and a 90-character text, 90 / 40
        /// = 2, plus one for the remainder of 10, gives 3 lines: characters 0–39, 40–79 and 80–89.
        /// An empty text adds no line.
        /// </summary>
        public void AgregaRenglones(string texto)
        {
            int totalrenglones = 0;
            string texto1 = null;

            totalrenglones = texto.Length / (_totalCaracteres.Value);
            if (texto.Length % (_totalCaracteres.Value) > 0)
                totalrenglones++;

            for (int r = 0; r <= totalrenglones - 1; r++)
            {
                // True while a full-width piece still fits; otherwise the last, shorter piece
                // takes the rest of the text.
                if (r * (_totalCaracteres.Value) <= (texto.Length - (_totalCaracteres.Value)))
                    texto1 = texto.Substring(r * (_totalCaracteres.Value), _totalCaracteres.Value);
                else
                    texto1 = texto.Substring(r * _totalCaracteres.Value, texto.Length - r * _totalCaracteres.Value);

                texto = Codifica(texto);
                _renglones.Add(texto1);
            }
        }

        /// <summary>
        /// Centers each '\r'-separated piece in TotalCaracteres. Trim also removes the '\n' left
        /// over when CRLF text is split on '\r'.
        /// </summary>
        public void AgregaRenglonCentrado(string texto)
        {
            int espacios = 0;
            int renglon = 0;
            string[] arreglo = null;

            texto = Codifica(texto);
            arreglo = texto.Split('\r');

            for (renglon = 0; renglon <= arreglo.Length - 1; renglon++)
            {
                texto = arreglo[renglon].Trim();
                // Target width is the left padding plus the text. With 40 and "FACTURA" (7), (40 -
                // 7) / 2 + 7 = 23, so PadLeft adds 16 spaces. Text of 40 characters or more gets
                // no padding, because the width is never above its length.
                espacios = (_totalCaracteres.Value - texto.Length) / 2 + texto.Length;
                if (espacios < 0)
                    espacios = 0;

                _renglones.Add(texto.PadLeft(espacios));
            }
        }

        /// <summary>
        /// Returns the text unchanged, so lines are stored exactly as given.
        /// </summary>
        public string Codifica(string texto)
        {
            return texto;
        }

        /// <summary>
        /// The loop runs from 0 to totalRenglones inclusive, so AgregaSalto(1) adds two '\r'
        /// entries.
        /// </summary>
        public void AgregaSalto(int totalRenglones)
        {
            for (int r = 0; r <= totalRenglones; r++)
                _renglones.Add('\r');
        }

        /// <summary>
        /// Adds the title and emisor data centered, then a dashed rule, then folio and receptor
        /// left-aligned, then a closing rule. The emisor name and RFC are trimmed here and sPagWeb
        /// is split in AgregaRenglonCentrado, so these must not be null.
        /// </summary>
        public void AgregaEncabezado(string titulo, string sPagWeb = "", string sFolioSistema = "", string sEmisorRazónSocial = "", string sEmisorRFC = "", string sReceptorRazonSocial = "", string sReceptorRFC = "")
        {
            AgregaRenglonCentrado(titulo);
            AgregaRenglonCentrado("Emisor: ");
            AgregaRenglonCentrado(sEmisorRazónSocial.Trim());
            AgregaRenglonCentrado(sEmisorRFC.Trim());
            AgregaRenglonCentrado(sPagWeb);
            AgregaSubrayado();
            // Folio and receptor lines are not wrapped; long values are split at print time after
            // TotalCaracteres characters.
            AgregaRenglon("Folio: " + sFolioSistema);
            AgregaRenglon("Receptor: " + sReceptorRFC);
            AgregaRenglon(sReceptorRazonSocial);
            AgregaSubrayado();
        }

        /// <summary>
        /// Each label sits on its own line with the value on the next; the label text must stay
        /// equal to the entries in subrayados to keep the underline.
        /// </summary>
        public void AgregaPie(string sNumFactura = "", string sUUID = "", string sLugarExp = "", string sFechaExp = "", string sNumCSD = "", string sNumSAT = "", string sFHCert = "", string sRegimenFiscal = "", string sFormaPago = "", string sCondiciones = "", string sCadena = "", string sSelloCFDI = "", string sSelloSAT = "", string sPie = "")
        {
            AgregaSubrayado();
            AgregaRenglon("Núm. Factura: " + sNumFactura);
            AgregaRenglon("Folio Fiscal:");
            AgregaRenglon(sUUID);
            AgregaRenglon("Lugar de Expedición:");
            AgregaRenglon(sLugarExp);
            AgregaRenglon("Fecha de Expedición:");
            AgregaRenglon(sFechaExp);
            AgregaRenglon("No. de Serie del Certificado del CSD:");
            AgregaRenglon(sNumCSD);
            AgregaRenglon("No. de Serie del Certificado del SAT:");
            AgregaRenglon(sNumSAT);
            AgregaRenglon("Fecha Hora Certificación:");
            AgregaRenglon(sFHCert);
            AgregaRenglon("Régimen Fiscal:");
            AgregaRenglon(sRegimenFiscal);
            AgregaRenglon("Forma de Pago:");
            AgregaRenglon(sFormaPago);
            AgregaRenglon("Condiciones:");
            AgregaRenglon(sCondiciones);
            AgregaRenglon("Cadena Original Complemento del SAT:");
            // The long certification strings go through AgregaRenglones, so they are cut at
            // TotalCaracteres when stored. Labels and short values go through AgregaRenglon as
            // single lines.
            AgregaRenglones(sCadena);
            AgregaRenglon("Sello Original del CFDI:");
            AgregaRenglones(sSelloCFDI);
            AgregaRenglon("Sello Original del SAT:");
            AgregaRenglones(sSelloSAT);
            // Each AgregaSalto(1) adds two break entries around the closing legend.
            AgregaSalto(1);
            AgregaRenglon(sPie);
            AgregaSalto(1);
        }

        public void AgregaSubrayado()
        {
            // A single "-" left-padded with '-' to TotalCaracteres gives a rule of 40 dashes by
            // default.
            AgregaRenglon("-".PadLeft((_totalCaracteres.Value), '-'));
        }

        /// <summary>
        /// Right-aligns the title in TotalCaracteres - 10 characters and the amount in the last 10.
        /// The amount uses "N2": two decimals and the current culture's group separators. With 40
        /// wide, "Total $:" is padded to 30, and in a culture using comma groups 1234.5 becomes "
        /// 1,234.50". PadLeft never cuts, so a wider amount makes the line longer.
        /// </summary>
        public void AgregaTotal(string titulo, double total)
        {
            int primeraColumna = 0;
            int segundaColumna = 10;
            primeraColumna = (_totalCaracteres.Value) - segundaColumna;
            // A title over 30 characters is split: its first 30 characters go on their own line,
            // and the rest is right-aligned beside the amount on the next line.
            if (titulo.Length > primeraColumna)
            {
                AgregaRenglon(titulo.Substring(0, primeraColumna));
                AgregaRenglon(titulo.Substring(primeraColumna, titulo.Length - primeraColumna).PadLeft(primeraColumna) + total.ToString("N2").PadLeft(segundaColumna));
            }
            else
                AgregaRenglon(titulo.PadLeft(primeraColumna) + total.ToString("N2").PadLeft(segundaColumna));
        }

        /// <summary>
        /// numeroCopias is not used; one print job is sent. Returns false when the job failed and
        /// its exception was logged.
        /// </summary>
        public bool ImprimeTicketsGrafico(int numeroCopias, string impresora)
        {
            try
            {
                //Se concatenan todos los renglones en uno solo
                StringBuilder contenidoTicket = new StringBuilder();
                // Each entry becomes its own line of the file, in the order it was added.
                for (int r = 0; r <= (_renglones.Count - 1); r++)
                    contenidoTicket.AppendLine(_renglones[r].ToString());

                //se prepara el documento a imprimir
                PrintDocument pd = new PrintDocument();
                pd.PrinterSettings.PrinterName = impresora;


                //se preparan los margenes
                pd.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);

                //se escribe el archivo con el formato de ticket
                _archivoTicket = Path.Combine(sRuta, _archivoTicket);
                // The ticket goes through a file that is overwritten on each call. streamToPrint
                // reads the file back, so pd_PrintPage sees the lines in the same order.
                File.WriteAllText(_archivoTicket, contenidoTicket.ToString());

                streamToPrint = new StreamReader(_archivoTicket);
                // Print raises PrintPage for every page before it returns, so the stream can be
                // closed in finally right after it.
                pd.PrintPage += new PrintPageEventHandler(pd_PrintPage);
                pd.Print();
                return true;

            }
            catch (Exception ex)
            {
                // Any failure (null sRuta, a file error, an invalid printer name) ends here. Only
                // the message is logged, and the caller gets false.
                oLog.AgregaLog(ex.Message, false);
                return false;
            }
            finally
            {
                if (streamToPrint != null)
                    streamToPrint.Close();
            }
        }

        public void ImprimeGrafico(string impresora)
        {
        }

        /// <summary>
        /// Writes quantity and name in TotalColumna characters, then the amount right-aligned in
        /// 10. With TotalColumna at 30, as Ticket sets it, quantity 2, name "Refresco" and amount
        /// 25 give "2 Refresco" padded to 30 plus "     25.00", 40 characters in all.
        /// </summary>
        public void AgregaArticulo(double cantidad, string nombre, double importe)
        {
            string renglon = null;
            string renglonCompleto = null;
            int longitudNombre = 30;
            // Names are cut to 30 characters. With TotalColumna at 30, quantity, space and name
            // then fit in the two lines below as long as the quantity text has 29 characters or
            // fewer.
            if (nombre.Length > longitudNombre)
            {
                nombre = nombre.Substring(0, longitudNombre);
            }
            renglonCompleto = cantidad.ToString() + " " + nombre;
            // Longer text is padded to two column widths. The first width goes on one line; the
            // second width plus the amount goes on the next.
            if (renglonCompleto.Length > TotalColumna)
            {
                renglonCompleto = renglonCompleto.PadRight(TotalColumna * 2, ' ');
                renglon = renglonCompleto.Substring(TotalColumna, TotalColumna);
                renglonCompleto = renglonCompleto.Substring(0, TotalColumna);
                this.AgregaRenglon(renglonCompleto);
                this.AgregaRenglon(renglon + importe.ToString("N2").PadLeft(10));
            }
            else
            {
                this.AgregaRenglon(renglonCompleto.PadRight(TotalColumna) + importe.ToString("N2").PadLeft(10));
            }
        }

        /// <summary>
        /// Always uses two lines: the name's first TotalColumna characters, then the next
        /// TotalColumna characters followed by the amount with no padding. Characters beyond twice
        /// TotalColumna are dropped.
        /// </summary>
        public void AgregaTotalIzq(string nombre, double importe)
        {
            string columna1 = null;
            string columna2 = null;
            columna2 = nombre;
            columna2 = columna2.PadRight(TotalColumna * 2, ' ');
            columna1 = columna2.Substring(TotalColumna, TotalColumna);
            columna2 = columna2.Substring(0, TotalColumna);
            this.AgregaRenglon(columna2);
            this.AgregaRenglon(columna1 + importe.ToString("N2"));
        }

        /// <summary>
        /// Lays out a row in three columns of _totalColumna1, _totalColumna2 and _totalColumna3
        /// characters (22, 6 and 12 at 40 wide). The third column is always right-aligned;
        /// izquierda chooses whether the second is left- or right-aligned.
        /// </summary>
        public void AgregaTresColumnas(string texto1, string texto2, string texto3, bool izquierda = true)
        {
            // A first value wider than its column gets a line of its own, and that column is left
            // blank on the row.
            if (texto1.Length > _totalColumna1)
            {
                AgregaRenglon(texto1);
                texto1 = "".PadRight(_totalColumna1);
            }
            else
            {
                texto1 = texto1.PadRight(_totalColumna1);
            }
            if (izquierda)
            {
                texto2 = texto2.PadRight(_totalColumna2);
                // When the trimmed first value, one space and the second value cannot share the
                // first two widths, the first column is moved to its own line. The second value is
                // then right-aligned across both widths.
                if (texto1.Trim().Length + texto2.Length + 1 > _totalColumna1 + _totalColumna2)
                {
                    AgregaRenglon(texto1);
                    texto2 = texto2.PadLeft(_totalColumna1 + _totalColumna2);
                    texto1 = "";
                }
                else
                {
                    // Joins the two values into exactly _totalColumna1 + _totalColumna2
                    // characters. With "Jugo" and "2", texto2 is "2" padded to 6 and "Jugo" is
                    // padded to 28 - 6 - 1 = 21. One space between them gives 28, and texto3
                    // padded to 12 makes 40.
                    texto2 = texto1.Trim().PadRight(_totalColumna1 + _totalColumna2 - texto2.Length -1) + " " + texto2;
                    texto1 = "";
                }
            }
            else
            {
                // With an empty first column, the second value is right-aligned across both
                // widths.
                if (string.IsNullOrEmpty(texto1.Trim()))
                {
                    texto2 = texto2.PadLeft(_totalColumna2 + _totalColumna1);
                    texto1 = "";
                }
                else
                {
                    // A second value that fits its 6 characters is right-aligned there, beside
                    // texto1 at its padded width.
                    if (texto2.Length <= _totalColumna2)
                    {
                        texto2 = texto2.PadLeft(_totalColumna2);
                    }
                    else
                    {
                        // Wider values follow the same sharing rule as the left-aligned branch.
                        if (texto1.Trim().Length + texto2.Length + 1 > _totalColumna1 + _totalColumna2)
                        {
                            AgregaRenglon(texto1);
                            texto2 = texto2.PadLeft(_totalColumna1 + _totalColumna2);
                            texto1 = "";
                        }
                        else
                        {
                            texto2 = texto1.Trim().PadRight(_totalColumna1 + _totalColumna2 - texto2.Length - 1) + " " + texto2;
                            texto1 = "";
                        }
                    }
                }
            }
            texto3 = texto3.PadLeft(_totalColumna3);
            AgregaRenglon(texto1 + texto2 + texto3);
        }

        /// <summary>
        /// Adds the text in TotalColumna-wide pieces, the last one padded with blanks.
        /// </summary>
        public void AgregaUnaColumna(string texto)
        {
            string[] arreglo = new string[1];
            int longitud = 0;
            int renglon = 0;

            // The piece count is the length divided by TotalColumna, rounded up. At 30, 65
            // characters give 3 pieces, the last one 5 characters plus 25 blanks. An empty text
            // adds no line.
            longitud = texto.Length / TotalColumna;
            if (texto.Length % TotalColumna > 0)
                longitud++;
            if (texto.Length > TotalColumna)
            {
                // arreglo holds the pieces while they are emitted; it grows to TotalColumna + 1
                // slots when more than one piece is needed.
                Array.Resize(ref arreglo, TotalColumna + 1);
                arreglo[0] = texto;
            }
            else
            {
                arreglo[0] = texto;
            }
            
            texto = texto.PadRight(TotalColumna * longitud, ' ');
            for (renglon = 0; renglon <= longitud - 1; renglon++)
            {
                arreglo[renglon] = texto.Substring(TotalColumna * renglon, TotalColumna);
                arreglo[renglon] = arreglo[renglon].PadRight(_totalColumna);
                AgregaRenglon(arreglo[renglon]);
            }
        }

        /// <summary>
        /// texto1 is cut into TotalColumna pieces, the last one padded with blanks, and texto2 is
        /// joined to the first piece only.
        /// </summary>
        public void AgregaDosColumnas(string texto1, string texto2, bool izquierda1 = true, bool izquierda2 = true)
        {
            string[] arreglo = new string[1];
            int longitud = 0;
            int renglon = 0;

            longitud = texto1.Length / TotalColumna;
            if (texto1.Length % TotalColumna > 0)
                longitud++;
            if (texto1.Length > TotalColumna)
            {
                Array.Resize(ref arreglo, TotalColumna + 1);
                arreglo[0] = texto1;
            }
            else
            {
                arreglo[0] = texto1;
            }
            // texto2 fills the TotalCaracteres - TotalColumna characters after the first column.
            // Ticket sets TotalColumna to 27, so "Descripción" is padded to 27 and "Importe" is
            // right-aligned in 13, 40 in all. A longer texto2 is not cut.
            if (izquierda2)
            {
                texto2 = texto2.PadRight(TotalCaracteres - _totalColumna);
            }
            else
            {
                texto2 = texto2.PadLeft(TotalCaracteres - _totalColumna);
            }           
            texto1 = texto1.PadRight(TotalColumna * longitud, ' ');
            for (renglon = 0; renglon <= longitud - 1; renglon++)
            {
                arreglo[renglon] = texto1.Substring(TotalColumna * renglon, TotalColumna);
                if (izquierda1)
                {
                    arreglo[renglon] = arreglo[renglon].PadRight(_totalColumna);
                }
                else
                {
                    arreglo[renglon] = arreglo[renglon].PadLeft(_totalColumna);
                }
                // Only the first piece carries the second column; later pieces stand alone.
                if (renglon == 0)
                {
                    AgregaRenglon(arreglo[renglon] + texto2);
                }
                else
                {
                    AgregaRenglon(arreglo[renglon]);
                }
            }
        }

        /// <summary>
        /// Draws up to lineasPagina lines per page from streamToPrint, each one font height below
        /// the previous. ReadLine continues where the previous page stopped, so a multi-page ticket
        /// resumes in the same stream.
        /// </summary>
        private void pd_PrintPage(object sender, PrintPageEventArgs ev)
        {
            float lineasPagina = 0;
            int lineaX = 0;
            string contenidoLinea = null;
            string contenidoLinea1 = null;
            int espacio = 0;
            Rectangle imagenRectangulo = new Rectangle();

            StringFormat formato = new StringFormat();
            formato.Alignment = StringAlignment.Near;
            formato.LineAlignment = StringAlignment.Near;
            // Each line fits its one-line rectangle; without NoClip libgdiplus drops the lines below
            // the top of a printer page.
            formato.FormatFlags = StringFormatFlags.NoClip;
            // Lines per page come from the margin height and the current font's line height. A
            // long line that is split counts as two.
            lineasPagina = ev.MarginBounds.Height / printFont.GetHeight(ev.Graphics);
            //restar a la cantidad del espacio en X para el logo

            _altoImagen = 100;
            // espacio is the y offset. It restarts at 100 on every page and grows by one font
            // height before each line is drawn.
            espacio = _altoImagen;
            while (lineaX < lineasPagina)
            {
                contenidoLinea = streamToPrint.ReadLine();
                if (contenidoLinea == null)
                {
                    // imprimioQR keeps the QR code from being drawn again if another page is
                    // requested.
                    if (!imprimioQR)
                    {
                        Image qrCode;
                        // GeneraQRCode returns null for an empty sQR or when encoding fails, and
                        // then the ticket is printed without the QR code.
                        qrCode = GeneraQRCode(sQR, QRCodeEncoder.ENCODE_MODE.BYTE, 4, 8, QRCodeEncoder.ERROR_CORRECTION.Q);
                        // Y is not set here, so it keeps the top of the last line drawn on this
                        // page, or 0 when none was drawn. The code is 113 units square, 70 units
                        // from the left.
                        imagenRectangulo.Width = 113;
                        imagenRectangulo.Height = 113;
                        imagenRectangulo.X = 70;
                        if (qrCode != null)
                            ev.Graphics.DrawImage(qrCode, imagenRectangulo);
                        imprimioQR = true;
                    }
                    ev.HasMorePages = false;
                    break;
                }


                // A line wider than TotalCaracteres is drawn as its first TotalCaracteres
                // characters, followed by the remainder as the next line; the remainder is not
                // split again.
                if (contenidoLinea.Length > _totalCaracteres)
                {
                    printFont.Dispose();
                    // The font is rebuilt for each line, so a subrayados label gets Underline and
                    // every other line gets the plain font; the previous font is disposed first.
                    if (subrayados.Contains(contenidoLinea))
                        printFont = new Font(NombreFuente, TamanoFuente, FontStyle.Underline);
                    else
                        printFont = new Font(NombreFuente, TamanoFuente);
                    contenidoLinea1 = contenidoLinea.Substring(0, TotalCaracteres);
                    // Moves down one line height; Convert.ToInt32 rounds the float height to the
                    // nearest whole unit.
                    espacio += Convert.ToInt32(printFont.GetHeight(ev.Graphics));
                    imagenRectangulo = new Rectangle(0, espacio, 250, printFont.Height + 20);
                    ev.Graphics.DrawString(contenidoLinea1, printFont, Brushes.Black, imagenRectangulo, formato);
                    lineaX++;
                    contenidoLinea1 = contenidoLinea.Substring(TotalCaracteres);
                }
                else
                {
                    contenidoLinea1 = contenidoLinea;
                }
                printFont.Dispose();
                if (subrayados.Contains(contenidoLinea1))
                    printFont = new Font(NombreFuente, TamanoFuente, FontStyle.Underline);
                else
                    printFont = new Font(NombreFuente, TamanoFuente);
                espacio += Convert.ToInt32(printFont.GetHeight(ev.Graphics));
                // Each line is drawn in a rectangle 250 units wide at the current offset; the
                // NoClip flag lets text that is longer still show.
                imagenRectangulo = new Rectangle(0, espacio, 250, printFont.Height);
                ev.Graphics.DrawString(contenidoLinea1, printFont, Brushes.Black, imagenRectangulo, formato);
                lineaX++;

                if (contenidoLinea != null)
                {
                    // contenidoLinea is never null here, so each page that ends on the line limit
                    // requests another page, and reading continues from the same stream; the end of
                    // the stream clears the request above.
                    ev.HasMorePages = true;
                }
                else
                {
                    ev.HasMorePages = false;
                }

                
            }
        }

        /// <summary>
        /// iEscala is not used.
        /// </summary>
        public Image GeneraQRCode(string sCadena, QRCodeEncoder.ENCODE_MODE oCodificacion, int iEscala, int iVersion, QRCodeEncoder.ERROR_CORRECTION oNivelCorreccion)
        {
            QRCodeEncoder codigoQR = new QRCodeEncoder();
            Image imageQR = null;
            if (string.IsNullOrEmpty(sCadena))
            {
                return imageQR;
            }
            else
            {
                try
                {
                    // Version, mode and correction level are set before Encode. pd_PrintPage
                    // passes version 8, byte mode and level Q.
                    codigoQR.QRCodeVersion = iVersion;
                    codigoQR.QRCodeEncodeMode = oCodificacion;
                    codigoQR.QRCodeErrorCorrect = oNivelCorreccion;

                    imageQR = codigoQR.Encode(sCadena);
                    return imageQR;
                }
                catch (Exception ex)
                {
                    // Only the message is logged, and imageQR is still null here.
                    oLog.AgregaLog(ex.Message, false);
                    return imageQR;
                }
            }
        }
    }
}
