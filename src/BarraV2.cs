using System;
using System.Drawing;
using System.Windows.Forms;

namespace Alvorio
{
    /// <summary>
    /// Progress bar drawn in the launcher's colours; Valor runs from 0 to 1.
    /// </summary>
    class BarraV2 : Control
    {
        double valor;

        public BarraV2()
        {
            DoubleBuffered = true;
            BackColor = Color.FromArgb(40, 28, 24);
            ForeColor = Color.FromArgb(246, 212, 136);
        }

        /// <summary>
        /// Filled fraction, clamped to 0..1; setting it repaints the bar.
        /// </summary>
        public double Valor
        {
            get { return valor; }
            set { valor = Math.Max(0, Math.Min(1, value)); Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (SolidBrush b = new SolidBrush(ForeColor))
                e.Graphics.FillRectangle(b, 0, 0, (int)(Width * valor), Height);
        }
    }
}
