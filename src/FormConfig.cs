using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Alvorio
{
    /// <summary>
    /// Modal settings dialog for the game client's Alvorio.cfg ("NAME value" lines): screen
    /// resolution (WIDTH, HEIGHT) and windowed mode (WINDOWED); OK saves and keeps every other
    /// line, Cancel leaves the file untouched.
    /// </summary>
    class FormConfig : Form
    {
        static readonly string[] Resolucoes = new string[] { "800x600", "1024x768", "1280x720", "1366x768", "1600x900", "1920x1080" };

        readonly string arquivo;
        ComboBox cResolucao;
        CheckBox cJanela;

        public FormConfig(string pasta)
        {
            arquivo = Path.Combine(pasta, "Alvorio.cfg");
            Text = "Configurações";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(300, 130);

            cResolucao = new ComboBox { Location = new Point(110, 15), Size = new Size(170, 24), DropDownStyle = ComboBoxStyle.DropDownList };
            cResolucao.Items.AddRange(Resolucoes);
            cJanela = new CheckBox { Text = "Modo janela", Location = new Point(20, 50), Size = new Size(260, 24) };
            Button bOk = new Button { Text = "OK", Location = new Point(110, 90), Size = new Size(80, 28), DialogResult = DialogResult.OK };
            Button bCancelar = new Button { Text = "Cancelar", Location = new Point(200, 90), Size = new Size(80, 28), DialogResult = DialogResult.Cancel };
            bOk.Click += delegate { Salvar(); };
            Controls.AddRange(new Control[] { new Label { Text = "Resolução:", Location = new Point(20, 18), Size = new Size(90, 20) }, cResolucao, cJanela, bOk, bCancelar });
            AcceptButton = bOk;
            CancelButton = bCancelar;

            Dictionary<string, string> v = Ler();
            string res = Valor(v, "WIDTH", "1024") + "x" + Valor(v, "HEIGHT", "768");
            if (!cResolucao.Items.Contains(res)) cResolucao.Items.Add(res);
            cResolucao.SelectedItem = res;
            cJanela.Checked = Valor(v, "WINDOWED", "0") == "1";
        }

        static string Valor(Dictionary<string, string> v, string nome, string padrao)
        {
            string r;
            return v.TryGetValue(nome, out r) ? r : padrao;
        }

        string[] Linhas() { return File.Exists(arquivo) ? File.ReadAllLines(arquivo, Encoding.Default) : new string[0]; }

        Dictionary<string, string> Ler()
        {
            Dictionary<string, string> v = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string l in Linhas())
            {
                string[] p = l.Trim().Split(new char[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length == 2) v[p[0]] = p[1].Trim();
            }
            return v;
        }

        /// <summary>
        /// Rewrites the three settings in place, appends those that were missing and keeps all
        /// other lines in their order.
        /// </summary>
        void Salvar()
        {
            string[] wh = ((string)cResolucao.SelectedItem).Split('x');
            Dictionary<string, string> novos = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            novos["WIDTH"] = wh[0];
            novos["HEIGHT"] = wh[1];
            novos["WINDOWED"] = cJanela.Checked ? "1" : "0";
            List<string> saida = new List<string>();
            foreach (string l in Linhas())
            {
                string nome = l.Trim().Split(' ', '\t')[0];
                if (novos.ContainsKey(nome)) { saida.Add(nome + " " + novos[nome]); novos.Remove(nome); }
                else saida.Add(l);
            }
            foreach (KeyValuePair<string, string> kv in novos) saida.Add(kv.Key + " " + kv.Value);
            File.WriteAllLines(arquivo, saida.ToArray(), Encoding.Default);
        }
    }
}
