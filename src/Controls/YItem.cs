namespace DormeVex.Controls
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Globalization;
    using DormeVex.Data;

    /// <summary>
    /// Definiert ein Label mit Wertebereich und Formatierung für Y1 - Y4.
    /// </summary>
    public partial class YItem : UserControl
    {
        #region Private Datenmember

        /// <summary>
        /// Enthält das Konfigurationsobjekt
        /// </summary>
        private CData cData = null;
        /// <summary>
        /// Speichert des zu verwendende Dezimaltrennzeichen 
        /// </summary>
        private char dezimalSeparator;
        #endregion

        #region Contructor
        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public YItem()
        {
            InitializeComponent();

            // Runs the decimals handler once so both value spinners take their decimal places and
            // step size from nUDDecimals before any user input.
            this.nUDDecimals_ValueChanged(null,null);
            // The separator is fixed when the control is constructed, so a later change of the
            // current culture does not reach the key filter.
            this.dezimalSeparator = this.InitDezimalSeperator();

        }
        #endregion

        #region Properties
        /// <summary>
        /// Gib die Bezeichnung für die Linie an
        /// </summary>
        [Category("Editor"),
        DefaultValue("y1")]
        public string LabelText
        {
            get
            {
                return (this.lbName.Text);
            }
            set
            {
                this.lbName.Text = value;
            }
        }

        /// <summary>
        /// Min
        /// </summary>
        [Category("Editor"),
        DefaultValue("-10.0")]
        public decimal MinValue
        {
            get
            {
                return (this.nUPMinValue.Value);
            }
            set
            {
                this.nUPMinValue.Value = value;
            }
        }

        /// <summary>
        /// Max
        /// </summary>
        [Category("Editor"),
        DefaultValue("10.0")]
        public decimal MaxValue
        {
            get
            {
                return (this.nUPMaxValue.Value);
            }
            set
            {
                this.nUPMaxValue.Value = value;
            }
        }

        /// <summary>
        /// Gibt die anzuzeigende Einheit an
        /// </summary>
        [Category("Editor"),
        DefaultValue("V")]
        public string UnitText
        {
            get
            {
                return (this.tbUnit.Text);
            }
            set
            {
                this.tbUnit.Text = value;
            }
        }

        /// <summary>
        /// Gibt die Refferenz
        /// </summary>
        public NumericUpDown MinControl
        {
            // These properties expose the spinners themselves, so callers can change Minimum,
            // Maximum or attach handlers directly.
            get
            {
                return this.nUPMinValue;
            }
        }
        public NumericUpDown MaxControl
        {
            get
            {
                return this.nUPMaxValue;
            }
        }
        /// <summary>
        /// Setting Value on this control runs nUDDecimals_ValueChanged, which rounds both Min and
        /// Max to the new precision.
        /// </summary>
        public NumericUpDown Decimals
        {
            get
            {
                return this.nUDDecimals;
            }
        }
        #endregion

        #region Event-Handler
        /// <summary>
        /// Reaktion auf Veränderung der Stellenzahl bei den Werten
        /// </summary>
        private void nUDDecimals_ValueChanged(object sender, EventArgs e)
        {
            // MinValue
            this.nUPMinValue.DecimalPlaces = (int)this.nUDDecimals.Value;
            // Rounding to the new precision uses round-half-to-even, e.g. -10.25 with one place
            // becomes -10.2; assigning Value can trigger the Min/Max handlers.
            this.nUPMinValue.Value = Math.Round(this.nUPMinValue.Value, this.nUPMinValue.DecimalPlaces);
            // The step is one unit in the last shown place, e.g. 2 places gives 1/10^2 = 0.01.
            this.nUPMinValue.Increment = Convert.ToDecimal(1/Math.Pow(10,this.nUPMinValue.DecimalPlaces));

            //MaxValue
            this.nUPMaxValue.DecimalPlaces = (int)this.nUDDecimals.Value;
            this.nUPMaxValue.Value = Math.Round(this.nUPMaxValue.Value, this.nUPMaxValue.DecimalPlaces);
            this.nUPMaxValue.Increment = Convert.ToDecimal(1/Math.Pow(10,this.nUPMaxValue.DecimalPlaces));
        }
        /// <summary>
        /// MaxValue
        /// </summary>
        private void nUPMaxValue_ValueChanged(object sender, EventArgs e)
        {
            // Keeps Min strictly below Max: if Max drops to Min or lower, Min moves one step below
            // Max, e.g. Max -10.0 pushes Min to -10.1.
            if (this.nUPMaxValue.Value <= this.nUPMinValue.Value)
            {
                // The Min step is also valid for Max because the decimals handler always sets both
                // steps to the same value.
                this.nUPMinValue.Value = this.nUPMaxValue.Value - this.nUPMinValue.Increment;
            }
        }

        /// <summary>
        /// MinValue
        /// </summary>
        private void nUPMinValue_ValueChanged(object sender, EventArgs e)
        {
            // This mirrors the Max handler: Min at or above Max lifts Max one step above Min.
            if (this.nUPMinValue.Value >= this.nUPMaxValue.Value)
            {
                this.nUPMaxValue.Value = this.nUPMinValue.Value + this.nUPMinValue.Increment;
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Initialisation/Bestimmen des zu verwendenden Dezimaltrennzeichens
        /// </summary>
        private char InitDezimalSeperator()
        {
            // Parses "5" + separator + "23" with the current culture; if that throws
            // FormatException, the comma is used. Only the first character of the separator is
            // returned.
            char    retVal;
            string  test;
            double  help;

            // Ausführung des Versuches
            string cult = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            string nformat = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            test = "5" + cult + "23";

            try
            {
                help = Convert.ToDouble(test);
            }
            catch (FormatException)
            {
                // Format exception tritt auf, nun wird
                // das Komma als Dezimaltrennzeichen verwendet.
                nformat = ",";
            }
            // inhatlich kein Fehler im Versuch
            retVal = nformat[0];

            return retVal;
        }

        #endregion
        
        #region Eventhandler
        /// <summary>
        /// Ausfiltern des zu verwendende Dezimaltrenzeichen beim
        /// Editieren der NumerigUpDown-Controles
        /// </summary>
        private void nUPValue_KeyPress(object sender, KeyPressEventArgs e)
        {
            // zusenden diesen Typs an alle Controle
            if (e.KeyChar == ',' || e.KeyChar == '.')
            {
                // Both ',' and '.' become the culture separator, so either key enters a decimal
                // point. All other keys pass through unchanged.
                e.KeyChar = this.dezimalSeparator;
            }
        }
        #endregion

    }
}
