using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Alvorio.Testes
{
    /// <summary>
    /// Tests of the launcher, run as public static methods of this class by Main; each prints PASS
    /// or FAIL, then a line with the counts. The launcher's classes are internal, so they are
    /// reached by reflection, with the launcher's folder pointed at a temp folder.
    /// </summary>
    public static class Testes
    {
        const BindingFlags Todos = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        static readonly Assembly Launcher = Assembly.Load("Alvorio");
        static string raiz, site;
        const string Servidor = "http://127.0.0.1:18931/";

        [STAThread]
        static int Main(string[] args)
        {
            string aqui = AppDomain.CurrentDomain.BaseDirectory;
            if (args.Length > 0 && args[0] == "--atualizado") { File.WriteAllText(Path.Combine(aqui, "reiniciado.txt"), "ok"); return 0; }
            if (args.Length == 3 && args[0] == "--autoatualizar") return FilhoAutoAtualizar(args[1], args[2]);

            raiz = aqui;
            while (!File.Exists(Path.Combine(raiz, "stubs/servidor.py"))) raiz = Path.GetDirectoryName(raiz.TrimEnd('/'));
            site = Temp();
            Process srv = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(raiz, "stubs/servidor.py") + "\" servir \"" + site + "\" 18931") { UseShellExecute = false });
            int ok = 0, falhas = 0;
            try
            {
                Thread.Sleep(1000);
                foreach (MethodInfo m in typeof(Testes).GetMethods(BindingFlags.Public | BindingFlags.Static).Where(delegate (MethodInfo x) { return x.Name != "Main"; }))
                {
                    try { m.Invoke(null, null); ok++; Console.WriteLine("PASS " + m.Name); }
                    catch (TargetInvocationException ex) { falhas++; Console.WriteLine("FAIL " + m.Name + ": " + ex.InnerException); }
                }
            }
            finally { srv.Kill(); }
            Console.WriteLine(ok + " passed, " + falhas + " failed");
            return falhas == 0 ? 0 : 1;
        }

        // -------- helpers --------

        static string Temp() { string d = Path.Combine(Path.GetTempPath(), "alvorio_" + Guid.NewGuid().ToString("N")); Directory.CreateDirectory(d); return d; }
        static Type Tipo(string nome) { return Launcher.GetType("Alvorio." + nome); }
        static object Chamar(object o, string metodo, params object[] a)
        {
            Type t = o as Type ?? o.GetType();
            try { return t.GetMethod(metodo, Todos).Invoke(o is Type ? null : o, a); }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
        }
        static object Ler(object o, string campo) { return o.GetType().GetField(campo, Todos).GetValue(o); }
        static void Por(object o, string campo, object v) { o.GetType().GetField(campo, Todos).SetValue(o, v); }
        static void Confirmar(bool c, string o) { if (!c) throw new Exception(o); }
        static bool Esperar(Func<bool> c, int ms)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!c() && sw.ElapsedMilliseconds < ms) { Application.DoEvents(); Thread.Sleep(50); }
            return c();
        }
        static void Escrever(string pasta, string rel, string texto)
        {
            string f = Path.Combine(pasta, rel);
            Directory.CreateDirectory(Path.GetDirectoryName(f));
            File.WriteAllText(f, texto);
        }
        static string Sha(byte[] b) { using (SHA256 s = SHA256.Create()) return BitConverter.ToString(s.ComputeHash(b)).Replace("-", "").ToLowerInvariant(); }

        /// <summary>Publishes a game folder with the stand-in server under site/sub and returns its manifest.</summary>
        static byte[] Publicar(string jogo, string sub, string cabecalho)
        {
            string cab = Path.Combine(jogo, "..", sub + ".cab");
            File.WriteAllText(cab, cabecalho);
            Process p = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(raiz, "stubs/servidor.py") + "\" publicar \"" + jogo + "\" \"" + Path.Combine(site, sub) + "\" \"" + cab + "\"") { UseShellExecute = false });
            p.WaitForExit();
            return File.ReadAllBytes(Path.Combine(site, sub, "manifest.txt"));
        }

        /// <summary>
        /// A launcher whose folder is pasta and which holds the given manifest as Atualizar leaves
        /// it after the signature check; trabalhando stays set, so no update pass starts by
        /// itself against the stand-in.
        /// </summary>
        static Form NovoLauncher(string pasta, byte[] manifesto, string servidor)
        {
            Form f = (Form)Activator.CreateInstance(Tipo("FormLauncher"));
            Por(f, "Pasta", pasta);
            Por(f, "trabalhando", true);
            if (manifesto == null) return f;
            object man = Chamar(Tipo("Manifesto"), "Ler", manifesto);
            Por(f, "man", man);
            Por(f, "servidorOk", servidor);
            IDictionary porCaminho = (IDictionary)Ler(f, "porCaminho");
            foreach (object a in (IEnumerable)Ler(man, "Arquivos"))
            {
                string c = (string)Ler(a, "Caminho");
                if ((bool)Chamar(Tipo("Util"), "CaminhoSeguro", c)) porCaminho[c] = a;
            }
            return f;
        }

        static List<Process> Jogos(Form f) { return (List<Process>)Ler(f, "jogos"); }

        /// <summary>Answers the next message box by clicking the named button, as a user would.</summary>
        static System.Windows.Forms.Timer Responder(string botao)
        {
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 100 };
            t.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    foreach (Control c in f.Controls)
                        if (f.GetType().Name.Contains("MessageBox") && c is Button && c.Text.Replace("&", "") == botao)
                        { t.Stop(); ((Button)c).PerformClick(); return; }
            };
            t.Start();
            return t;
        }

        /// <summary>A game folder holding the stand-in client, with a launcher that has started one client.</summary>
        static Form LauncherComJogo(string manifestoExtra, out string pasta)
        {
            pasta = Temp();
            File.Copy(Path.Combine(raiz, "stubs/bin/Alvorio.bin"), Path.Combine(pasta, "Alvorio.bin"));
            Escrever(pasta, "pack/root.eix", "dados");
            string sub = Path.GetFileName(pasta);
            byte[] m = Publicar(pasta, sub, "VERSAO\t1\n" + manifestoExtra);
            Form f = NovoLauncher(pasta, m, Servidor + sub + "/");
            f.Show();
            Chamar(f, "AbrirJogo");
            Confirmar(Jogos(f).Count == 1 && !f.Visible, "o jogo não abriu");
            return f;
        }

        static void Fechar(Form f)
        {
            foreach (Process p in Jogos(f)) try { p.Kill(); p.WaitForExit(); } catch { }
            ((System.Windows.Forms.Timer)Ler(f, "timerMonitor")).Stop();
            f.Dispose();
        }

        // -------- start and update check --------

        public static void Inicio_JanelaMostraARecusaDoManifestoDoStandIn()
        {
            string jogo = Temp();
            Escrever(jogo, "pack/root.eix", "dados");
            Publicar(jogo, "", "SITE\thttps://site.example\nVERSAO\t1\n");
            Form f = (Form)Activator.CreateInstance(Tipo("FormLauncher"));
            Por(f, "Pasta", jogo);
            f.Show();
            string[] textos = f.Controls.Cast<Control>().Select(delegate (Control c) { return c.Text; }).ToArray();
            foreach (string t in new string[] { "JOGAR", "Verificar arquivos", "Site", "Configurações", "X", "_" })
                Confirmar(textos.Contains(t), "falta o botão " + t);
            Confirmar(f.ClientSize.Width == 900 && f.ClientSize.Height == 540 && f.Controls.Cast<Control>().Any(delegate (Control c) { return c.GetType().Name == "BarraV2"; }), "janela incompleta");
            Label status = (Label)Ler(f, "lStatus");
            Confirmar(Esperar(delegate { return status.Text == "Não foi possível verificar as atualizações." && !(bool)Ler(f, "trabalhando"); }, 20000), "status: " + status.Text);
            Esperar(delegate { return false; }, 300);
            Confirmar(!((Button)Ler(f, "bJogar")).Enabled && Ler(f, "man") == null, "JOGAR ligado sem manifesto assinado");
            f.Dispose();
        }

        public static void VerificarAssinatura_SoAceitaAssinaturaValida()
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
            {
                byte[] dados = Encoding.UTF8.GetBytes("VERSAO\t2\n");
                byte[] sig = rsa.SignData(dados, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                string chave = rsa.ToXmlString(false);
                Confirmar((bool)Chamar(Tipo("Util"), "VerificarAssinatura", dados, sig, chave), "assinatura válida recusada");
                dados[0] ^= 1;
                Confirmar(!(bool)Chamar(Tipo("Util"), "VerificarAssinatura", dados, sig, chave), "dado alterado aceito");
                Confirmar(!(bool)Chamar(Tipo("Util"), "VerificarAssinatura", dados, new byte[3], chave), "lixo aceito");
            }
        }

        public static void Caminhos_SegurosENormalizados()
        {
            Type u = Tipo("Util");
            foreach (string c in new string[] { "pack/a.eix", "lib\\x.pyc", "Alvorio.bin" })
                Confirmar((bool)Chamar(u, "CaminhoSeguro", c), "recusado: " + c);
            foreach (string c in new string[] { "", " ", "/etc/passwd", "\\x", "C:\\x", "c:x", "pack/../../x", "..\\x" })
                Confirmar(!(bool)Chamar(u, "CaminhoSeguro", c), "aceito: " + c);
            Confirmar((string)Chamar(u, "Normalizar", "\\pack\\sub\\a.eix") == "pack/sub/a.eix", "Normalizar");
        }

        public static void Manifesto_LeTodasAsLinhas()
        {
            byte[] t = Encoding.UTF8.GetBytes("# comentário\r\nSITE\thttps://a.example\r\n\r\nVERSAO\t2.1\nNOTICIA\tUm\nNOTICIA\tDois\n" +
                "ARQUIVO\tI\tABC\t10\t7\tlib/x.cfg\nREMOVER\tvelho.dll\nPROCESSO\tCheat.EXE\nJANELA\tMeu Hack\nMODULO\tInj.DLL\n");
            object m = Chamar(Tipo("Manifesto"), "Ler", t);
            Confirmar((string)Ler(m, "Site") == "https://a.example" && (string)Ler(m, "Versao") == "2.1", "site/versão");
            Confirmar(string.Join("|", (List<string>)Ler(m, "Noticias")) == "Um|Dois" && ((List<string>)Ler(m, "Remover"))[0] == "velho.dll", "notícias/remover");
            object a = ((IList)Ler(m, "Arquivos"))[0];
            Confirmar((string)Ler(a, "Modo") == "I" && (long)Ler(a, "Tamanho") == 10 && (long)Ler(a, "TamanhoGz") == 7 && (string)Ler(a, "Caminho") == "lib/x.cfg", "ARQUIVO");
            Confirmar(((HashSet<string>)Ler(m, "ProcessosBloqueados")).Contains("cheat.exe") && ((HashSet<string>)Ler(m, "JanelasBloqueadas")).Contains("meu hack")
                && ((HashSet<string>)Ler(m, "ModulosBloqueados")).Contains("inj.dll"), "bloqueados em minúsculas");
        }

        // -------- behind the manifest check --------

        public static void Quarentena_RemovidosEEstranhos()
        {
            string pasta = Temp();
            Escrever(pasta, "pack/root.eix", "ok");
            Escrever(pasta, "miles/som.m3d", "ok");
            Form f = NovoLauncher(pasta, Publicar(pasta, "q", "REMOVER\tpack/root.eix\n"), null);
            Escrever(pasta, "hack.dll", "x");
            Escrever(pasta, "leia.txt", "x");
            Escrever(pasta, "pack/sub/extra.eix", "x");
            Escrever(pasta, "miles/mss.cfg", "x");
            Escrever(pasta, "miles/hack.asi", "x");
            // Atualizar's removal step: each REMOVER path that exists goes to quarantine.
            foreach (string rem in (List<string>)Ler(Ler(f, "man"), "Remover"))
                Chamar(f, "Quarentena", Path.Combine(pasta, rem), "removido pela atualização");
            Chamar(f, "LimparEstranhos");
            string[] q = Directory.GetFiles(Path.Combine(pasta, "_quarentena"), "*", SearchOption.AllDirectories)
                .Select(delegate (string x) { return x.Substring(x.IndexOf("_quarentena") + 28).Replace('\\', '/'); }).OrderBy(delegate (string x) { return x; }).ToArray();
            Confirmar(string.Join(",", q) == "hack.dll.bloqueado,miles/hack.asi.bloqueado,pack/root.eix.bloqueado,pack/sub/extra.eix.bloqueado", "quarentena: " + string.Join(",", q));
            Confirmar(File.Exists(Path.Combine(pasta, "leia.txt")) && File.Exists(Path.Combine(pasta, "miles/mss.cfg")) && File.Exists(Path.Combine(pasta, "miles/som.m3d")), "arquivo legítimo movido");
            f.Dispose();
        }

        public static void Conferir_HashTamanhoGravavelECache()
        {
            string pasta = Temp();
            foreach (string n in new string[] { "pack/bom.eix", "pack/mexido.eix", "pack/curto.eix", "pack/falta.eix", "config.cfg" }) Escrever(pasta, n, "conteudo " + n);
            string sub = Path.GetFileName(pasta);
            byte[] m = Encoding.UTF8.GetString(Publicar(pasta, sub, "")).Replace("ARQUIVO\tF\t" + Sha(Encoding.UTF8.GetBytes("conteudo config.cfg")), "ARQUIVO\tI\t" + Sha(Encoding.UTF8.GetBytes("conteudo config.cfg")))
                .Select(delegate (char c) { return (byte)c; }).ToArray();
            Form f = NovoLauncher(pasta, m, null);
            File.WriteAllText(Path.Combine(pasta, "pack/mexido.eix"), "CONTEUDO pack/mexido.eix");
            File.WriteAllText(Path.Combine(pasta, "pack/curto.eix"), "x");
            File.Delete(Path.Combine(pasta, "pack/falta.eix"));
            File.WriteAllText(Path.Combine(pasta, "config.cfg"), "o cliente mudou");
            IEnumerable falta = (IEnumerable)Chamar(f, "Conferir", true, false);
            string nomes = string.Join(",", falta.Cast<object>().Select(delegate (object a) { return (string)Ler(a, "Caminho"); }).OrderBy(delegate (string x) { return x; }));
            Confirmar(nomes == "pack/curto.eix,pack/falta.eix,pack/mexido.eix", "fila: " + nomes);
            Chamar(f, "GravarCache");
            Chamar(f, "LerCache");
            string[] bom = (string[])((IDictionary)Ler(f, "cache"))["pack/bom.eix"];
            Confirmar(bom != null && bom[2] == Sha(Encoding.UTF8.GetBytes("conteudo pack/bom.eix")) && File.Exists(Path.Combine(pasta, "temp_v2/verificacao.dat")), "cache");
            Confirmar(!((IDictionary)Ler(f, "cache")).Contains("pack/mexido.eix"), "hash errado no cache");
            f.Dispose();
        }

        public static void BaixarArquivo_ContinuaDoGzParcial()
        {
            string origem = Temp(), pasta = Temp();
            byte[] dados = new byte[300000];
            new Random(7).NextBytes(dados);
            Directory.CreateDirectory(Path.Combine(origem, "pack"));
            File.WriteAllBytes(Path.Combine(origem, "pack/grande.epk"), dados);
            string sub = Path.GetFileName(origem);
            Form f = NovoLauncher(pasta, Publicar(origem, sub, ""), Servidor + sub + "/");
            object a = ((IList)Ler(Ler(f, "man"), "Arquivos"))[0];
            byte[] gz = File.ReadAllBytes(Path.Combine(site, sub, "files", Sha(dados) + ".gz"));
            Directory.CreateDirectory(Path.Combine(pasta, "temp_v2"));
            File.WriteAllBytes(Path.Combine(pasta, "temp_v2", Sha(dados) + ".gz.part"), gz.Take(gz.Length / 2).ToArray());
            List<long> prog = new List<long>();
            Chamar(f, "BaixarArquivo", a, new Action<long>(delegate (long n) { prog.Add(n); }));
            Confirmar(prog.Count > 0 && prog[0] > gz.Length / 2 && prog.Last() == gz.Length, "não continuou: " + string.Join(",", prog));
            Confirmar(Sha(File.ReadAllBytes(Path.Combine(pasta, "pack/grande.epk"))) == Sha(dados) && !File.Exists(Path.Combine(pasta, "temp_v2", Sha(dados) + ".gz.part")), "arquivo não instalado");
            // A partial file of full size whose data is broken is fetched again on the next attempt.
            File.Delete(Path.Combine(pasta, "pack/grande.epk"));
            File.WriteAllBytes(Path.Combine(pasta, "temp_v2", Sha(dados) + ".gz.part"), new byte[gz.Length]);
            Chamar(f, "BaixarArquivo", a, new Action<long>(delegate { }));
            Confirmar(Sha(File.ReadAllBytes(Path.Combine(pasta, "pack/grande.epk"))) == Sha(dados), "o .gz.part estragado não foi baixado de novo");
            f.Dispose();
        }

        public static void AutoAtualizar_TrocaOExecutavelEReinicia()
        {
            string pasta = Temp(), novo = Temp();
            string eu = Path.GetFileName(typeof(Testes).Assembly.Location);
            foreach (string n in new string[] { eu, eu + ".config", "Alvorio.exe" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, n), Path.Combine(pasta, n));
            byte[] versaoNova = File.ReadAllBytes(Path.Combine(pasta, eu)).Concat(Encoding.ASCII.GetBytes("versao nova")).ToArray();
            File.WriteAllBytes(Path.Combine(novo, eu), versaoNova);
            string sub = Path.GetFileName(novo);
            Publicar(novo, sub, "");
            Process filho = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(pasta, eu) + "\" --autoatualizar \"" + Path.Combine(site, sub, "manifest.txt") + "\" " + Servidor + sub + "/") { UseShellExecute = false });
            Confirmar(filho.WaitForExit(60000) && filho.ExitCode == 0, "o launcher não saiu depois da troca");
            Confirmar(Sha(File.ReadAllBytes(Path.Combine(pasta, eu))) == Sha(versaoNova) && File.Exists(Path.Combine(pasta, eu + ".old")), "executável não trocado");
            Confirmar(Esperar(delegate { return File.Exists(Path.Combine(pasta, "reiniciado.txt")); }, 30000), "a versão nova não foi iniciada com --atualizado");
        }

        /// <summary>
        /// The child of AutoAtualizar_TrocaOExecutavelEReinicia: this copied executable is the
        /// launcher's own file; AutoAtualizar runs on a worker, and the exit it posts ends this process.
        /// </summary>
        static int FilhoAutoAtualizar(string manifesto, string servidor)
        {
            Form f = NovoLauncher(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'), File.ReadAllBytes(manifesto), servidor);
            IntPtr h = f.Handle;
            new Thread(delegate () { Chamar(f, "AutoAtualizar"); }) { IsBackground = true }.Start();
            Esperar(delegate { return false; }, 60000);
            return 2;
        }

        public static void ModoDono_AssinaturaRuimFicaDesligado()
        {
            string arq = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "MODO_DONO_NAO_DISTRIBUIR.txt");
            try
            {
                foreach (string linha in new string[] { "ASSINATURA:" + Convert.ToBase64String(new byte[384]), "ASSINATURA:não é base64" })
                {
                    File.WriteAllText(arq, "dono\n" + linha + "\n");
                    using (Form f = (Form)Activator.CreateInstance(Tipo("FormLauncher")))
                        Confirmar(!(bool)Ler(f, "ModoDono") && ((Label)Ler(f, "lVersao")).Text == "", "modo dono ligado por " + linha);
                }
            }
            finally { File.Delete(arq); }
        }

        // -------- window parts --------

        /// <summary>Clicks "Configurações" on the launcher; the open dialog is handed to usar, as a user would use it.</summary>
        static void Configurar(Form launcher, Action<Form> usar)
        {
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 100 };
            t.Tick += delegate
            {
                Form c = Application.OpenForms.Cast<Form>().FirstOrDefault(delegate (Form x) { return x.GetType().Name == "FormConfig"; });
                if (c != null) { t.Stop(); usar(c); }
            };
            t.Start();
            ((Button)Ler(launcher, "bConfig")).PerformClick();
            Confirmar(!t.Enabled, "o diálogo não abriu");
        }

        public static void FormConfig_SalvaOQueMudouEMantemOResto()
        {
            string pasta = Temp(), cfg = Path.Combine(pasta, "Alvorio.cfg");
            File.WriteAllText(cfg, "WIDTH 800\nMUSIC_VOLUME 0.5\nHEIGHT 600\nWINDOWED 0\n");
            Form f = NovoLauncher(pasta, null, null);
            f.Show();
            string lida = null;
            Configurar(f, delegate (Form c)
            {
                ComboBox res = c.Controls.OfType<ComboBox>().First();
                lida = (string)res.SelectedItem;
                res.SelectedItem = "1280x720";
                c.Controls.OfType<CheckBox>().First().Checked = true;
                c.Controls.OfType<Button>().First(delegate (Button b) { return b.Text == "OK"; }).PerformClick();
            });
            Confirmar(lida == "800x600", "resolução lida: " + lida);
            Confirmar(File.ReadAllText(cfg).Replace("\r", "") == "WIDTH 1280\nMUSIC_VOLUME 0.5\nHEIGHT 720\nWINDOWED 1\n", "salvo: " + File.ReadAllText(cfg));
            Configurar(f, delegate (Form c)
            {
                c.Controls.OfType<CheckBox>().First().Checked = false;
                c.Controls.OfType<Button>().First(delegate (Button b) { return b.Text == "Cancelar"; }).PerformClick();
            });
            Confirmar(File.ReadAllText(cfg).Contains("WINDOWED 1"), "Cancelar gravou");
            f.Dispose();
        }

        // -------- game start and protection --------

        public static void AbrirJogo_RastreiaEscondeELimitaATres()
        {
            string pasta;
            Form f = LauncherComJogo("", out pasta);
            Confirmar((IntPtr)Ler(f, "job") != IntPtr.Zero && Jogos(f)[0].MainModule.FileName == Path.Combine(pasta, "Alvorio.bin"), "cliente fora do job");
            for (int i = 0; i < 3; i++) Chamar(f, "AbrirJogo");
            Confirmar(Jogos(f).Count == 3 && Jogos(f).All(delegate (Process p) { return !p.HasExited; }), "limite: " + Jogos(f).Count);
            Fechar(f);
        }

        public static void Monitor_FechaOsClientesQuandoPackMuda()
        {
            string pasta;
            Form f = LauncherComJogo("", out pasta);
            // After a session ends, a pass quarantines a file under pack/; the next client is not closed for it.
            Jogos(f)[0].Kill();
            Jogos(f)[0].WaitForExit();
            Chamar(f, "Monitorar");
            Escrever(pasta, "pack/estranho.eix", "x");
            Chamar(f, "Quarentena", Path.Combine(pasta, "pack/estranho.eix"), "estranho");
            Esperar(delegate { return Ler(f, "violacaoArquivo") != null; }, 5000);
            Chamar(f, "AbrirJogo");
            Process p = Jogos(f)[0];
            System.Windows.Forms.Timer r = Responder("OK");
            Chamar(f, "Monitorar");
            r.Stop();
            Confirmar(!p.HasExited, "o cliente novo foi fechado por uma mudança de antes dele");
            File.AppendAllText(Path.Combine(pasta, "pack/root.eix"), "trapaça");
            r = Responder("OK");
            Confirmar(Esperar(delegate { return p.HasExited && f.Visible && !r.Enabled; }, 15000), "o cliente continua aberto depois da mudança em pack/");
            Fechar(f);
        }

        public static void Monitor_FechaOsClientesComProcessoProibido()
        {
            string pasta;
            Form f = LauncherComJogo("PROCESSO\tTrapaca\n", out pasta);
            Process p = Jogos(f)[0];
            File.Copy(Path.Combine(pasta, "Alvorio.bin"), Path.Combine(pasta, "../trapaca"), true);
            Process trapaca = Process.Start(new ProcessStartInfo(Path.Combine(pasta, "../trapaca")) { UseShellExecute = false });
            try
            {
                System.Windows.Forms.Timer r = Responder("OK");
                Confirmar(Esperar(delegate { return p.HasExited && f.Visible && !r.Enabled; }, 15000), "o cliente continua aberto com o programa proibido");
            }
            finally { trapaca.Kill(); Fechar(f); }
        }

        public static void Monitor_MataClienteAbertoPorFora()
        {
            string pasta;
            Form f = LauncherComJogo("", out pasta);
            Process fora = Process.Start(new ProcessStartInfo(Path.Combine(pasta, "Alvorio.bin")) { UseShellExecute = false });
            Confirmar(Esperar(delegate { return fora.HasExited; }, 15000) && Jogos(f).Count == 1 && !Jogos(f)[0].HasExited, "o cliente de fora continua aberto");
            Fechar(f);
        }

        public static void SegundaAbertura_MostraAJanelaEscondida()
        {
            string pasta;
            Form f = LauncherComJogo("", out pasta);
            MethodInfo main = Launcher.EntryPoint;
            // Each start signals the auto-reset event once; launchers of earlier tests may still wait on it.
            for (int i = 0; i < 30 && !f.Visible; i++) { main.Invoke(null, new object[] { new string[0] }); Esperar(delegate { return f.Visible; }, 200); }
            Confirmar(f.Visible && !f.IsDisposed, "a janela continua escondida");
            Fechar(f);
        }

        public static void Fechar_PerguntaAntesEMataOCliente()
        {
            string pasta;
            Form f = LauncherComJogo("", out pasta);
            Process p = Jogos(f)[0];
            f.Show();
            Responder("No");
            f.Close();
            Confirmar(!f.IsDisposed && !p.HasExited, "fechou sem perguntar");
            Responder("Yes");
            f.Close();
            Confirmar(f.IsDisposed && p.WaitForExit(5000), "o cliente sobreviveu ao fechamento");
        }
    }
}
