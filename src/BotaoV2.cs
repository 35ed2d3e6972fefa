using System.Drawing;
using System.Windows.Forms;

namespace Alvorio
{
    /// <summary>
    /// Flat button in the launcher's colours; Grande gives the bigger bold text of JOGAR.
    /// </summary>
    class BotaoV2 : Button
    {
        bool grande;

        public BotaoV2()
        {
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderColor = Color.FromArgb(246, 212, 136);
            BackColor = Color.FromArgb(40, 28, 24);
            ForeColor = Color.FromArgb(255, 248, 236);
            Font = new Font("Georgia", 9.5f, FontStyle.Regular);
        }

        public bool Grande
        {
            get { return grande; }
            set { grande = value; Font = new Font("Georgia", value ? 18f : 9.5f, value ? FontStyle.Bold : FontStyle.Regular); }
        }
    }
}
