/*
 * Runs a Windows Forms game launcher that keeps the folder matching a signed manifest, starts game
 * clients and closes them when it detects tampering. Updating runs on a background thread: a
 * manifest is accepted only if its RSA signature verifies, and its entries are then indexed by
 * path. The launcher replaces itself first if needed, then quarantines removed or foreign files,
 * checks every file against its hash (with a hash cache) and downloads what is wrong with resume
 * and retry. Jogar repeats that pass before starting Alvorio.bin inside a job object and hiding
 * the window. A two-second UI timer then combines file-watcher hits, blocked processes, windows,
 * modules and game processes started outside the launcher, and it kills the clients and
 * re-verifies when it finds a reason. The manifest, path index, hash cache, client list and the
 * trabalhando flag are shared by the UI thread and the worker threads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Alvorio
{
    /// <summary>
    /// Borderless main window that owns all update, launch and protection state; the worker threads
    /// touch the UI only through UI(), which posts to the message loop.
    /// </summary>
    class FormLauncher : Form
    {
        /// <summary>
        /// Cap on clients alive at once; Jogar and AbrirJogo both compare it with jogos only after
        /// LimparJogos has dropped exited processes.
        /// </summary>
        const int MaxClientes = 3;
        /// <summary>
        /// Extensions that are quarantined when found unlisted in the root folder, and that make a
        /// root-level change count as tampering while a game runs; subfolders use the rules in
        /// LimparEstranhos and AvaliarMudanca instead.
        /// </summary>
        static readonly string[] ExtPerigosasRaiz = new string[] { ".dll", ".asi", ".mix", ".flt", ".m3d", ".py", ".pyc", ".pyo", ".exe", ".bin", ".bat", ".cmd", ".vbs", ".ps1", ".ahk", ".lua", ".mss" };

        /// <summary>
        /// Folder of the executable; every manifest path is resolved under it, and relative keys
        /// are built by cutting Pasta.Length characters off full paths.
        /// </summary>
        readonly string Pasta;
        /// <summary>
        /// True only when the owner file's signature verifies for this PC and folder; it disables
        /// removal, quarantine, watcher alerts and the unlisted-DLL check, and allows play with no
        /// server reachable.
        /// </summary>
        readonly bool ModoDono;

        /// <summary>
        /// Null until a verified manifest is loaded; Jogar and ProcurarCheat do nothing while it is
        /// null.
        /// </summary>
        Manifesto man;
        /// <summary>
        /// Manifest entries whose path passes CaminhoSeguro, keyed case-insensitively; a file whose
        /// key is absent here is treated as foreign by the cleanup, the watcher and the module
        /// scan.
        /// </summary>
        Dictionary<string, EntradaArquivo> porCaminho = new Dictionary<string, EntradaArquivo>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Hash cache: path to {length, last-write UTC ticks, hash}, loaded by LerCache and saved
        /// by GravarCache as tab-separated lines.
        /// </summary>
        Dictionary<string, string[]> cache = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Server that supplied the verified manifest; BaixarArquivo fetches every file from this
        /// same base address.
        /// </summary>
        string servidorOk;

        Label lStatus, lDetalhe, lVersao, lNoticias;
        BarraV2 barra;
        BotaoV2 bJogar, bVerificar, bSite, bConfig, bFechar, bMin;
        System.Windows.Forms.Timer timerMonitor;
        /// <summary>
        /// Clients started or adopted by this launcher; entries are pruned by LimparJogos, so Count
        /// means live clients only after a call to it.
        /// </summary>
        readonly List<Process> jogos = new List<Process>();
        /// <summary>
        /// Job object created on the first launch and reused for every later client.
        /// </summary>
        IntPtr job = IntPtr.Zero;
        FileSystemWatcher vigia;
        /// <summary>
        /// Written by watcher callbacks on pool threads and read and cleared by the UI timer, or
        /// by AbrirJogo when no client is open; only the most recent path between two ticks is
        /// reported.
        /// </summary>
        volatile string violacaoArquivo;
        /// <summary>
        /// Set while an update or pre-launch pass runs, so a second click cannot start an
        /// overlapping pass.
        /// </summary>
        volatile bool trabalhando;

        public FormLauncher()
        {
            Pasta = Path.GetDirectoryName(Application.ExecutablePath);
            ModoDono = false;
            // Owner mode needs a line "ASSINATURA:" followed by base64; the signed text is the PC
            // id plus the lower-cased folder, so a file copied to another machine or folder fails,
            // and any exception (such as bad base64) leaves the mode off.
            try
            {
                string fdono = Path.Combine(Pasta, "MODO_DONO_NAO_DISTRIBUIR.txt");
                if (File.Exists(fdono))
                {
                    string asd = null;
                    // Substring(11) drops exactly the 11 characters of "ASSINATURA:"; only the
                    // first such line is used.
                    foreach (string l in File.ReadAllLines(fdono))
                        if (l.StartsWith("ASSINATURA:")) { asd = l.Substring(11).Trim(); break; }
                    if (asd != null)
                        ModoDono = Util.VerificarAssinatura(Encoding.UTF8.GetBytes(Util.IdDoPc() + "|" + Pasta.ToLowerInvariant()),
                            Convert.FromBase64String(asd),
                            "<RSAKeyValue><Modulus>9YjnzW4468e3ppfub2QPw/WdfvEwfOrlwrdYHjS4TFQqDljruvP5lGhGks5QNqDtAli+LmYVWP/w5h9DBwWViN13bjG8NkLeI9yKhycPF4Yoq1z3LwesDq0UBOn8b1fcoKonOamjx//B08u9rJapQBTI7PJblUk3z4XZk0Xn8fUoI+nxRMUyWRz0J4P0vA/jdGzXAtodF6ea+Zy9UEDY38OHHnccZj0h9q3wa2pA9EuqF1vTVjsD2vq7Y4agdKbmBfu+RDGlbpL5mPtJHOadH1gjwtDoXNXhr3RYgjy16weh6Pd4kzS7zRVgBUg2xO2xmVhfrap8SvjXDG6O7VQ8q5KJY04RAY+/w40YRY2GfrUp9oNjHxOURGwNEsBvvxaeYef7PHcYC+8q7yqn6BeE3zPCAgmKk2/XP5QPtynk81xxAgp/29HZ8SgKUN2VO54qqTz7VSOpBReGO2LurotVvrPvynb/MLiAOie0L4ZIPQC4y5NUA2GEaaYv/cLeZGnV</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
                }
            }
            catch { ModoDono = false; }

            Text = "Alvorio";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(900, 540);
            DoubleBuffered = true;
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }
            // The background comes from an embedded resource; when it is missing, the solid
            // BackColor is shown instead.
            Stream s = typeof(FormLauncher).Assembly.GetManifestResourceStream("fundo.jpg");
            if (s != null) BackgroundImage = Image.FromStream(s);
            BackColor = Color.FromArgb(11, 7, 6);

            // The window has no border, so mouse-down on the form and on the labels (wired below)
            // is the only way to move it.
            MouseDown += Arrastar;

            lNoticias = Rotulo(40, 200, 470, 190, 10.5f, Color.FromArgb(255, 248, 236), FontStyle.Regular);
            lStatus = Rotulo(40, 420, 600, 24, 11f, Color.FromArgb(246, 212, 136), FontStyle.Bold);
            lDetalhe = Rotulo(40, 444, 600, 20, 9f, Color.FromArgb(216, 205, 209), FontStyle.Regular);
            barra = new BarraV2 { Location = new Point(40, 470), Size = new Size(600, 20) };
            lVersao = Rotulo(40, 500, 600, 18, 8f, Color.FromArgb(160, 150, 150), FontStyle.Regular);

            bJogar = new BotaoV2 { Text = "JOGAR", Grande = true, Location = new Point(670, 430), Size = new Size(190, 70), Enabled = false };
            bVerificar = new BotaoV2 { Text = "Verificar arquivos", Location = new Point(670, 384), Size = new Size(190, 34), Enabled = false };
            bSite = new BotaoV2 { Text = "Site", Location = new Point(670, 296), Size = new Size(190, 34) };
            bConfig = new BotaoV2 { Text = "Configurações", Location = new Point(670, 340), Size = new Size(190, 34) };
            bFechar = new BotaoV2 { Text = "X", Location = new Point(856, 12), Size = new Size(32, 28) };
            bMin = new BotaoV2 { Text = "_", Location = new Point(818, 12), Size = new Size(32, 28) };

            Controls.AddRange(new Control[] { lNoticias, lStatus, lDetalhe, barra, lVersao, bJogar, bVerificar, bSite, bConfig, bFechar, bMin });
            foreach (Control c in new Control[] { lNoticias, lStatus, lDetalhe, lVersao })
                c.MouseDown += Arrastar;

            bFechar.Click += delegate { Close(); };
            bMin.Click += delegate { WindowState = FormWindowState.Minimized; };
            bSite.Click += delegate { AbrirSite(); };
            bConfig.Click += delegate
            {
                // The dialog is modal and disposed after closing; a failure to build it is
                // reported instead of crashing the launcher.
                try { using (FormConfig tela = new FormConfig(Pasta)) tela.ShowDialog(this); }
                catch (Exception ex) { MessageBox.Show("Não foi possível abrir as configurações: " + ex.Message, "Alvorio"); }
            };
            bJogar.Click += delegate { Jogar(); };
            bVerificar.Click += delegate { IniciarAtualizacao(true); };

            // WinForms timer, so Monitorar runs on the UI thread; it starts only in AbrirJogo and
            // stops when no clients remain or after a violation.
            timerMonitor = new System.Windows.Forms.Timer();
            timerMonitor.Interval = 2000;
            timerMonitor.Tick += delegate { Monitorar(); };
            lVersao.Text = ModoDono ? "MODO DONO (pasta mestre): nada é apagado nesta pasta" : "";
            // The first update waits until the form is shown, so the window handle exists before
            // workers post status through BeginInvoke.
            Shown += delegate { IniciarAtualizacao(false); };

            // se já tem cliente aberto (atalho do jogo aberto), qualquer abertura extra do launcher só serve
            // para mostrá-lo na frente, sem voltar a tela que foi escondida no meio do jogo
            EventWaitHandle evMostrar = new EventWaitHandle(false, EventResetMode.AutoReset, @"Local\Alvorio_Launcher_Mostrar");
            // The event is auto-reset, so each signal wakes one wait and causes one Mostrar; the
            // thread is a background thread and does not keep the process alive on exit.
            Thread esp = new Thread(delegate ()
            {
                while (true)
                {
                    evMostrar.WaitOne();
                    UI(delegate { Mostrar(); });
                }
            });
            esp.IsBackground = true;
            esp.Start();
        }

        /// <summary>
        /// Shared factory for the transparent Georgia labels; AutoEllipsis cuts long news and
        /// detail text to the fixed size.
        /// </summary>
        Label Rotulo(int x, int y, int w, int h, float tam, Color cor, FontStyle st)
        {
            return new Label { Location = new Point(x, y), Size = new Size(w, h), BackColor = Color.Transparent, ForeColor = cor, Font = new Font("Georgia", tam, st), AutoEllipsis = true };
        }
        void Arrastar(object s, MouseEventArgs e)
        {
            // Releasing capture and sending a caption-area button-down makes Windows run its own
            // window-move loop, as if the title bar were dragged.
            if (e.Button != MouseButtons.Left) return;
            Nativo.ReleaseCapture();
            Nativo.SendMessage(Handle, Nativo.WM_NCLBUTTONDOWN, (IntPtr)Nativo.HT_CAPTION, IntPtr.Zero);
        }
        void AbrirSite()
        {
            // Read once, since a pass on the worker thread may set the field to null meanwhile.
            Manifesto m = man;
            string url = m != null ? m.Site : "https://site.example";
            if (!url.StartsWith("https://")) return;
            try { Process.Start(url); } catch { }
        }

        /// <summary>
        /// Runs a on the UI thread, posting asynchronously when called from a worker, so callers
        /// never wait for the UI; after disposal the call is dropped.
        /// </summary>
        void UI(Action a) { if (IsDisposed) return; if (InvokeRequired) BeginInvoke(a); else a(); }
        /// <summary>
        /// A null detail keeps the previous detail text, while "" clears it.
        /// </summary>
        void Status(string s, string d) { UI(delegate { lStatus.Text = s; if (d != null) lDetalhe.Text = d; }); }

        // -------- fechar o launcher --------

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Exited clients are pruned first, so the prompt appears only if a client is still
            // alive; answering No cancels the close and leaves the games running.
            LimparJogos();
            if (jogos.Count > 0)
            {
                if (MessageBox.Show("O jogo está aberto. Fechar o launcher também fecha o jogo.\n\nFechar mesmo assim?", "Alvorio", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
                foreach (Process p in jogos)
                    try { p.Kill(); } catch { }
            }
            base.OnFormClosing(e);
        }

        // -------- atualização --------

        void IniciarAtualizacao(bool completa)
        {
            // Besides the overlap guard, verification is refused while any client is alive,
            // because files it could replace may be in use.
            if (trabalhando) return;
            LimparJogos();
            if (jogos.Count > 0)
            {
                MessageBox.Show("Feche o jogo antes de verificar os arquivos.", "Alvorio");
                return;
            }
            trabalhando = true;
            bJogar.Enabled = false;
            bVerificar.Enabled = false;
            // The pass runs on a background thread; any exception is logged and shown, and JOGAR
            // is re-enabled only when Atualizar returns true.
            new Thread(delegate ()
            {
                bool ok = false;
                try { ok = Atualizar(completa); }
                catch (Exception ex) { Log("ERRO atualizar: " + ex); Status("Erro: " + ex.Message, "Verifique sua internet e tente de novo (Verificar arquivos)."); }
                trabalhando = false;
                UI(delegate
                {
                    bVerificar.Enabled = true;
                    bJogar.Enabled = ok;
                    if (ok) barra.Valor = 1;
                });
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Downloads a small resource fully into memory, bypassing HTTP caches, with a 15 s request
        /// timeout and a 30 s read timeout; bodies over 32 MiB (33554432 bytes) are rejected.
        /// </summary>
        byte[] Baixar(string url)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.UserAgent = "AlvorioLauncher/1";
            req.Timeout = 15000;
            req.ReadWriteTimeout = 30000;
            req.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
            using (WebResponse resp = req.GetResponse())
            using (Stream st = resp.GetResponseStream())
            using (MemoryStream ms = new MemoryStream())
            {
                st.CopyTo(ms);
                if (ms.Length > 33554432) throw new Exception("resposta grande demais");
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Returns true when every listed file is verified; false when no manifest verified, when
        /// the launcher just replaced itself, or when files still fail after downloading.
        /// </summary>
        bool Atualizar(bool completa)
        {
            ApagarVelho();
            Status("Conectando ao servidor de atualização...", "");

            Exception ultimo = null;
            man = null;
            // Up to two rounds over the whole server list, stopping at the first verified
            // manifest; with servers A and B the order is A, B, A, B, and ultimo keeps the last
            // failure for logging.
            for (int t = 0; t < 2 && man == null; t++)
                foreach (string s in Config.Servidores)
                {
                    try
                    {
                        byte[] dados = Baixar(s + "manifest.txt");
                        // The signature file is base64 text, trimmed before decoding.
                        byte[] assinatura = Convert.FromBase64String(Encoding.ASCII.GetString(Baixar(s + "manifest.sig")).Trim());
                        // The manifest bytes are checked against the embedded public key before
                        // parsing; a bad signature counts as a failure and moves on to the next
                        // server.
                        if (!Util.VerificarAssinatura(dados, assinatura, "<RSAKeyValue><Modulus>9YjnzW4468e3ppfub2QPw/WdfvEwfOrlwrdYHjS4TFQqDljruvP5lGhGks5QNqDtAli+LmYVWP/w5h9DBwWViN13bjG8NkLeI9yKhycPF4Yoq1z3LwesDq0UBOn8b1fcoKonOamjx//B08u9rJapQBTI7PJblUk3z4XZk0Xn8fUoI+nxRMUyWRz0J4P0vA/jdGzXAtodF6ea+Zy9UEDY38OHHnccZj0h9q3wa2pA9EuqF1vTVjsD2vq7Y4agdKbmBfu+RDGlbpL5mPtJHOadH1gjwtDoXNXhr3RYgjy16weh6Pd4kzS7zRVgBUg2xO2xmVhfrap8SvjXDG6O7VQ8q5KJY04RAY+/w40YRY2GfrUp9oNjHxOURGwNEsBvvxaeYef7PHcYC+8q7yqn6BeE3zPCAgmKk2/XP5QPtynk81xxAgp/29HZ8SgKUN2VO54qqTz7VSOpBReGO2LurotVvrPvynb/MLiAOie0L4ZIPQC4y5NUA2GEaaYv/cLeZGnV</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>"))
                        { ultimo = new Exception("assinatura inválida"); continue; }
                        man = Manifesto.Ler(dados);
                        servidorOk = s;
                        // Leaves the server loop; the outer loop then ends because man is set.
                        break;
                    }
                    catch (Exception ex) { ultimo = ex; }
                }
            // modo dono: roda a partir do que esta na pasta mesmo sem internet (sem apagar/quarentena)
            if (man == null && ModoDono)
            {
                // Owner mode with no server: an empty manifest lets play go ahead on the local
                // files, and every file check below is skipped by returning early.
                man = new Manifesto();
                Status("Servidor de atualização indisponível (modo dono: pode jogar).", ultimo != null ? ultimo.Message : "");
                return true;
            }
            if (man == null)
            {
                Log("Sem manifesto valido: " + ultimo);
                Status("Não foi possível verificar as atualizações.", "Servidor de atualização indisponível ou resposta adulterada. Tente novamente.");
                return false;
            }

            // Rebuilt on every pass; entries with unsafe paths never enter the index, so files at
            // those paths are treated as foreign. The new index is filled aside and then swapped
            // in, since the monitor and the watcher read it while a pass runs.
            Dictionary<string, EntradaArquivo> novoIndice = new Dictionary<string, EntradaArquivo>(StringComparer.OrdinalIgnoreCase);
            foreach (EntradaArquivo a in man.Arquivos)
                if (Util.CaminhoSeguro(a.Caminho)) novoIndice[a.Caminho] = a;
            porCaminho = novoIndice;

            UI(delegate
            {
                lNoticias.Text = string.Join("\n\n", man.Noticias.ToArray());
                lVersao.Text = (ModoDono ? "MODO DONO  |  " : "") + "Versão do cliente: " + man.Versao;
            });

            // Self-update comes before any cleanup or download; when it swaps the executable, the
            // process exits from the UI thread shortly after.
            if (AutoAtualizar()) return false; // o launcher reiniciou; nada além do download do launcher
            if (!ModoDono)
            {
                // 1) nominais que o manifesto manda apagar
                foreach (string rem in man.Remover)
                {
                    // Removal paths get the same CaminhoSeguro filter as entries, and the files
                    // are moved to quarantine rather than deleted.
                    if (!Util.CaminhoSeguro(rem)) continue;
                    string full = Path.Combine(Pasta, rem);
                    if (File.Exists(full)) Quarentena(full, "removido pela atualização");
                }
                // 2) arquivos estranhos na raiz e nas pastas tratadas
                LimparEstranhos();
            }

            LerCache();
            // The first check shows progress; completa=true forces a rehash of every file instead
            // of trusting the cache for large ones.
            List<EntradaArquivo> baixar = Conferir(completa, true);
            if (baixar.Count > 0)
            {
                long total = 0;
                // Progress is measured in compressed bytes, since that is what travels over the
                // network.
                foreach (EntradaArquivo a in baixar) total += a.TamanhoGz;
                long feito = 0;
                Stopwatch sw = Stopwatch.StartNew();
                int i = 0;
                foreach (EntradaArquivo a in baixar)
                {
                    i++;
                    // feitoAntes holds the bytes finished before this file, so the callback reports
                    // a running total; for example, after a 10 MB file, a callback with n = 3 MB
                    // sets feito to 13 MB.
                    long feitoAntes = feito;
                    BaixarArquivo(a, delegate (long n)
                    {
                        feito = feitoAntes + n;
                        // The elapsed time is floored at half a second, so the first callbacks
                        // cannot show an absurd speed.
                        double vel = feito / Math.Max(0.5, sw.Elapsed.TotalSeconds);
                        Status("Baixando atualização (" + i + " de " + baixar.Count + ")...", a.Caminho + "  -  " + MB(feito) + " de " + MB(total) + "  (" + MB((long)vel) + "/s)");
                        UI(delegate { barra.Valor = total > 0 ? (double)feito / total : 1; });
                    });
                    // After each file, the total jumps to the full compressed size, even when part
                    // of it came from an earlier resumed download.
                    feito = feitoAntes + a.TamanhoGz;
                }
                // The cache is saved before the re-check, so hashes computed during download
                // survive even if the re-check fails.
                GravarCache();
                // The quiet second check uses the cache; any file still failing makes the pass
                // return false and names up to three of them.
                List<EntradaArquivo> faltando = Conferir(false, false);
                if (faltando.Count > 0)
                {
                    Status("Alguns arquivos não puderam ser atualizados.",
                        string.Join(", ", faltando.Select(delegate (EntradaArquivo r) { return r.Caminho; }).Take(3).ToArray()));
                    return false;
                }
            }
            GravarCache();
            Status("Pronto para jogar!", "Todos os arquivos verificados.");
            return true;
        }

        /// <summary>
        /// Megabytes with one decimal: 5242880 bytes gives "5.0 MB" (5242880 / 1048576 =
        /// 5.0).
        /// </summary>
        static string MB(long b) { return (b / 1048576.0).ToString("0.0") + " MB"; }

        // confere os arquivos contra o manifesto; completa=true recalcula o hash de tudo (Verificar arquivos)
        List<EntradaArquivo> Conferir(bool completa, bool mostrar)
        {
            // Returns the entries that must be downloaded; cache entries are refreshed for files
            // that verify.
            List<EntradaArquivo> falta = new List<EntradaArquivo>();
            List<EntradaArquivo> trab = new List<EntradaArquivo>();
            foreach (EntradaArquivo a in man.Arquivos)
                if (Util.CaminhoSeguro(a.Caminho) && !EhOProprioLauncher(a)) trab.Add(a);

            long total = 0;
            foreach (EntradaArquivo a in trab) total += a.Tamanho;
            long feito = 0;
            int n = 0;
            foreach (EntradaArquivo a in trab)
            {
                n++;
                string local = Path.Combine(Pasta, a.Caminho.Replace('/', '\\'));
                // Status is updated every fifth file and for each file over 8 MiB (8 << 20 =
                // 8388608 bytes), keeping UI posts few on folders with many small files.
                if (mostrar && (n % 5 == 0 || a.Tamanho > 8 << 20))
                {
                    Status("Verificando arquivos do cliente...", a.Caminho);
                    // Copy of feito taken now, because the posted delegate runs later, after feito
                    // has grown.
                    long f = feito;
                    UI(delegate { barra.Valor = total > 0 ? (double)f / total : 0; });
                }
                feito += a.Tamanho;

                FileInfo fi = new FileInfo(local);
                // A missing file is always fetched, including writable ("I") entries.
                if (!fi.Exists) { falta.Add(a); continue; }
                // Writable entries are only checked for existence, because the client may rewrite
                // them.
                if (a.Modo == "I") continue; // gravável: o cliente pode guardar configuração aqui

                if (fi.Length != a.Tamanho) { falta.Add(a); continue; }

                string[] c;
                // A cache hit needs the same length, the same last-write ticks and the hash the
                // manifest expects now.
                bool usarCache = cache.TryGetValue(a.Caminho, out c) && c[0] == fi.Length.ToString() && c[1] == fi.LastWriteTimeUtc.Ticks.ToString() && c[2] == a.Hash;
                // The cache can skip only files over 32 MiB and only on a quick pass; a 40 MiB
                // unchanged file is skipped, while a 1 MiB file is hashed every time.
                if (usarCache && !completa && a.Tamanho > (32 << 20)) continue;

                string hash;
                // A file that cannot be read, such as one locked by another process, is queued for
                // download instead of stopping the pass.
                try { hash = Util.Sha256Arquivo(local); }
                catch (IOException) { falta.Add(a); continue; }

                if (hash != a.Hash)
                {
                    Log("Arquivo alterado/corrompido: " + a.Caminho);
                    falta.Add(a);
                    continue;
                }
                // Only files that matched the hash are cached, with the length and time read
                // before hashing.
                cache[a.Caminho] = new string[] { fi.Length.ToString(), fi.LastWriteTimeUtc.Ticks.ToString(), hash };
            }
            return falta;
        }

        bool EhOProprioLauncher(EntradaArquivo a)
        {
            // Compares the entry with the bare executable file name, so only a root-level entry
            // can match.
            return string.Equals(a.Caminho, Path.GetFileName(Application.ExecutablePath), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Fetches files/&lt;hash&gt;.gz from servidorOk, unpacks it and installs it only if the
        /// SHA-256 matches; temp names come from the hash, so a partial download resumes across
        /// runs.
        /// </summary>
        void BaixarArquivo(EntradaArquivo a, Action<long> prog)
        {
            string tdir = Path.Combine(Pasta, "temp_v2");
            Directory.CreateDirectory(tdir);
            string part = Path.Combine(tdir, a.Hash + ".gz.part");
            string novo = Path.Combine(tdir, a.Hash + ".novo");

            // Empty files are created locally with no request, and cached with the expected hash.
            if (a.Tamanho == 0)
            {
                string destino = Path.Combine(Pasta, a.Caminho.Replace('/', '\\'));
                Directory.CreateDirectory(Path.GetDirectoryName(destino));
                File.WriteAllBytes(destino, new byte[0]);
                FileInfo efi = new FileInfo(destino);
                cache[a.Caminho] = new string[] { "0", efi.LastWriteTimeUtc.Ticks.ToString(), a.Hash };
                return;
            }

            // Up to five attempts, sleeping 2, 4, 6 and 8 seconds between them; the fifth failure
            // is thrown to Atualizar.
            for (int tentativa = 1; ; tentativa++)
            {
                try
                {
                    // 1) baixa o .gz (continuando de onde parou)
                    long existente = File.Exists(part) ? new FileInfo(part).Length : 0;
                    // A partial file longer than the expected compressed size cannot be a prefix
                    // of it and is discarded.
                    if (existente > a.TamanhoGz) { File.Delete(part); existente = 0; }
                    // When the partial file already has the full size, the request is skipped and
                    // the file goes straight to unpacking.
                    if (existente < a.TamanhoGz)
                    {
                        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(servidorOk + "files/" + a.Hash + ".gz");
                        req.UserAgent = "AlvorioLauncher/1";
                        req.Timeout = 20000;
                        req.ReadWriteTimeout = 60000;
                        // Asks only for the bytes after what is already on disk.
                        if (existente > 0) req.AddRange(existente);
                        using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                        {
                            // A server that ignores the range answers with the whole body, so the
                            // partial file is rewritten from the start instead of appended.
                            if (existente > 0 && resp.StatusCode != HttpStatusCode.PartialContent) existente = 0;
                            using (Stream st = resp.GetResponseStream())
                            using (FileStream fs = new FileStream(part, existente > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write))
                            {
                                byte[] buf = new byte[262144];
                                int l;
                                long rec = existente;
                                while ((l = st.Read(buf, 0, buf.Length)) > 0)
                                {
                                    fs.Write(buf, 0, l);
                                    rec += l;
                                    // The callback receives the bytes of this .gz on disk,
                                    // including any resumed prefix.
                                    prog(rec);
                                }
                            }
                        }
                    }

                    // 2) descompacta em arquivo temporário e confere o hash
                    // Broken compressed data deletes the partial file, so the next attempt
                    // downloads it again instead of unpacking the same bytes.
                    try
                    {
                        using (FileStream fs = File.OpenRead(part))
                        using (GZipStream gz = new GZipStream(fs, CompressionMode.Decompress))
                        using (FileStream outp = File.Create(novo))
                            gz.CopyTo(outp, 1048576);
                    }
                    catch { File.Delete(part); throw; }
                    // The hash is taken on the unpacked file; on a mismatch both temp files are
                    // deleted, so the next attempt starts from zero.
                    string hash = Util.Sha256Arquivo(novo);
                    if (hash != a.Hash)
                    {
                        File.Delete(part);
                        File.Delete(novo);
                        throw new Exception("arquivo baixado não confere: " + a.Caminho);
                    }

                    // 3) instala no lugar certo
                    string destino = Path.Combine(Pasta, a.Caminho.Replace('/', '\\'));
                    Directory.CreateDirectory(Path.GetDirectoryName(destino));
                    if (File.Exists(destino))
                    {
                        // Clears attributes such as read-only, which would make the delete fail.
                        File.SetAttributes(destino, FileAttributes.Normal);
                        File.Delete(destino);
                    }
                    // The file is moved in only after verification, so the destination never holds
                    // a partial or unverified file.
                    File.Move(novo, destino);
                    File.Delete(part);

                    FileInfo fi = new FileInfo(destino);
                    // The cache records the installed file's own length and time, so the next
                    // quick check can trust it.
                    cache[a.Caminho] = new string[] { fi.Length.ToString(), fi.LastWriteTimeUtc.Ticks.ToString(), hash };
                    return;
                }
                catch (Exception ex)
                {
                    Log("Falha baixando " + a.Caminho + " (tentativa " + tentativa + "): " + ex.Message);
                    if (tentativa >= 5) throw new Exception("não foi possível baixar " + a.Caminho);
                    Thread.Sleep(2000 * tentativa);
                }
            }
        }

        /// <summary>
        /// Returns true only when a new launcher has been installed and an exit posted; a missing
        /// entry, a matching hash or an open client returns false.
        /// </summary>
        bool AutoAtualizar()
        {
            string eu = Application.ExecutablePath;
            EntradaArquivo a;
            if (!porCaminho.TryGetValue(Path.GetFileName(eu), out a)) return false;
            if (Util.Sha256Arquivo(eu) == a.Hash) return false;
            // While a client is alive, the launcher is not replaced and the rest of the pass
            // continues with the current executable.
            if (jogos.Count > 0) return false; // launcher novo só quando fechar o jogo aberto
            Status("Atualizando o launcher...", "");
            string tdir = Path.Combine(Pasta, "temp_v2");
            Directory.CreateDirectory(tdir);
            // Copies the expected hash and sizes under a temp path, so BaixarArquivo downloads
            // into temp_v2 instead of over the running file.
            EntradaArquivo na = new EntradaArquivo { Modo = "F", Hash = a.Hash, Tamanho = a.Tamanho, TamanhoGz = a.TamanhoGz, Caminho = "temp_v2/launcher_novo.exe" };
            BaixarArquivo(na, delegate { });
            string novoExe = Path.Combine(Pasta, "temp_v2\\launcher_novo.exe"), velho = eu + ".old";
            if (File.Exists(velho)) File.Delete(velho);
            // The running executable is renamed aside to .old and the new one moved into its name;
            // ApagarVelho removes .old on the next run.
            File.Move(eu, velho);
            File.Move(novoExe, eu);
            UI(delegate
            {
                // The new launcher is started with --atualizado before this process exits; the
                // exit runs on the UI thread.
                try { Process.Start(new ProcessStartInfo(eu, "--atualizado") { WorkingDirectory = Pasta }); } catch { }
                trabalhando = false;
                Environment.Exit(0);
            });
            return true;
        }

        /// <summary>
        /// Deletes the leftover .old executable, retrying up to ten times with a 300 ms pause after
        /// each failed attempt.
        /// </summary>
        void ApagarVelho()
        {
            string velho = Application.ExecutablePath + ".old";
            for (int i = 0; i < 10 && File.Exists(velho); i++)
                try { File.Delete(velho); } catch { Thread.Sleep(300); }
        }

        void LimparEstranhos()
        {
            // raiz: extensões perigosas
            foreach (string f in Directory.GetFiles(Pasta))
            {
                string nome = Path.GetFileName(f);
                string ext = Path.GetExtension(f).ToLowerInvariant();
                // A root file is quarantined only if all four hold: it is not listed, it is not
                // this executable or its .old copy, and its extension is in ExtPerigosasRaiz.
                if (!porCaminho.ContainsKey(nome)
                    && !string.Equals(f, Application.ExecutablePath, StringComparison.OrdinalIgnoreCase)
                    && !nome.Equals(Path.GetFileName(Application.ExecutablePath) + ".old", StringComparison.OrdinalIgnoreCase)
                    && (Array.IndexOf(ExtPerigosasRaiz, ext) >= 0))
                    Quarentena(f, "arquivo estranho na pasta do jogo");
            }
            // pastas tratadas: terceiros fora (só cfg/inf na miles são legítimos)
            foreach (string d in new string[] { "pack", "lib", "miles" })
            {
                string pasta = Path.Combine(Pasta, d);
                if (!Directory.Exists(pasta)) continue;
                // Inside pack, lib and miles every unlisted file at any depth is quarantined,
                // whatever its extension, except .cfg and .inf under miles.
                foreach (string f in Directory.GetFiles(pasta, "*", SearchOption.AllDirectories))
                {
                    // Keys come from Util.Normalizar on the part after Pasta; Quarentena,
                    // AvaliarMudanca and ProcurarCheat build them the same way, so lookups in
                    // porCaminho agree.
                    string rel = Util.Normalizar(f.Substring(Pasta.Length));
                    if (porCaminho.ContainsKey(rel)) continue;
                    string ext = Path.GetExtension(f).ToLowerInvariant();
                    if (d == "miles" && (ext == ".cfg" || ext == ".inf")) continue;
                    Quarentena(f, "arquivo estranho em " + d);
                }
            }
        }

        /// <summary>
        /// Moves the file to _quarentena/&lt;timestamp&gt;/&lt;relative path&gt;.bloqueado, keeping
        /// the folder layout; any failure is only logged and the file stays where it was.
        /// </summary>
        void Quarentena(string f, string motivo)
        {
            try
            {
                string rel = Util.Normalizar(f.Substring(Pasta.Length));
                // The timestamp has one-second resolution, so each pass gets its own folder and
                // files are renamed, not deleted.
                string destino = Path.Combine(Pasta, Path.Combine("_quarentena", Path.Combine(DateTime.Now.ToString("yyyyMMdd_HHmmss"), rel.Replace('/', '\\') + ".bloqueado")));
                Directory.CreateDirectory(Path.GetDirectoryName(destino));
                File.SetAttributes(f, FileAttributes.Normal);
                File.Move(f, destino);
                Log("Quarentena (" + motivo + "): " + rel);
            }
            catch (Exception ex) { Log("Falha quarentena " + f + ": " + ex.Message); }
        }

        string ArquivoCache { get { return Path.Combine(Pasta, Path.Combine("temp_v2", "verificacao.dat")); } }

        /// <summary>
        /// Each line is path, length, ticks and hash separated by tabs; lines without exactly four
        /// fields are skipped, and any read error leaves the cache empty so files are rehashed.
        /// </summary>
        void LerCache()
        {
            cache.Clear();
            try
            {
                if (!File.Exists(ArquivoCache)) return;
                foreach (string l in File.ReadAllLines(ArquivoCache, Encoding.UTF8))
                {
                    string[] p = l.Split('\t');
                    if (p.Length == 4) cache[p[0]] = new string[] { p[1], p[2], p[3] };
                }
            }
            catch { cache.Clear(); }
        }
        /// <summary>
        /// Writes the whole cache back in the same format; errors are ignored, which only costs
        /// rehashing next time.
        /// </summary>
        void GravarCache()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ArquivoCache));
                File.WriteAllLines(ArquivoCache, cache.Select(delegate (KeyValuePair<string, string[]> kv) { return kv.Key + "\t" + string.Join("\t", kv.Value); }), Encoding.UTF8);
            }
            catch { }
        }
        /// <summary>
        /// Appends one timestamped line per call; logging failures are swallowed so they never
        /// break an update or the monitor.
        /// </summary>
        void Log(string s)
        {
            try { File.AppendAllText(Path.Combine(Pasta, "launcher_log.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + s + "\r\n", Encoding.UTF8); }
            catch { }
        }

        // -------- abrir o jogo --------

        void Jogar()
        {
            // Ignored during a pass or before any manifest has loaded.
            if (trabalhando || man == null) return;
            LimparJogos();
            if (jogos.Count >= MaxClientes)
            {
                MessageBox.Show("Limite de " + MaxClientes + " clientes abertos ao mesmo tempo neste computador.", "Alvorio", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            bJogar.Enabled = false;
            // The check before launch passes null, so only process names, version info and window
            // titles are checked; module and debugger checks need running clients.
            string cheatAgora = ProcurarCheat(null);
            if (cheatAgora != null)
            {
                MessageBox.Show("O jogo não pode ser aberto porque um programa proibido está aberto:\n\n" + cheatAgora + "\n\nFeche esse programa e tente novamente.\nUso de hack = banimento.", "Alvorio", MessageBoxButtons.OK, MessageBoxIcon.Error);
                bJogar.Enabled = true;
                return;
            }
            trabalhando = true;
            bVerificar.Enabled = false;
            // A quick update runs again before every launch, so files changed since the last check
            // are repaired first; the game opens on the UI thread only when it succeeds.
            new Thread(delegate ()
            {
                bool ok = false;
                try { ok = Atualizar(false); }
                catch (Exception ex) { Log("ERRO atualizar antes de jogar: " + ex); Status("Erro: " + ex.Message, jogos.Count > 0 ? "Feche os clientes abertos para atualizar e tente de novo." : "Tente de novo."); }
                trabalhando = false;
                UI(delegate
                {
                    bVerificar.Enabled = true;
                    bJogar.Enabled = true;
                    if (ok) AbrirJogo();
                });
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Starts one client and tracks it for the monitor; any start failure is logged and shown,
        /// and the button is re-enabled either way.
        /// </summary>
        void AbrirJogo()
        {
            LimparJogos();
            if (jogos.Count >= MaxClientes) return;
            // With no client open, a change flagged since the last session came from the pass
            // that has just checked the files, so it is not held against the new client.
            if (jogos.Count == 0) violacaoArquivo = null;
            string cliente = Path.Combine(Pasta, "Alvorio.bin");
            try
            {
                // Created once and kept, so all clients share the same kill-on-close job.
                if (job == IntPtr.Zero) job = Nativo.CriarJobMataAoFechar();
                Process p;
                try
                {
                    // Starting without the shell gives a process handle that can be put in the
                    // job.
                    p = Process.Start(new ProcessStartInfo(cliente) { WorkingDirectory = Pasta, UseShellExecute = false });
                    Nativo.AssignProcessToJobObject(job, p.Handle);
                }
                catch (Win32Exception ex)
                {
                    // 740 is the Windows "elevation required" error; only then is the start
                    // retried elevated through the shell, and every other error goes to the outer
                    // catch.
                    if (ex.NativeErrorCode != 740) throw;
                    p = Process.Start(new ProcessStartInfo(cliente) { WorkingDirectory = Pasta, UseShellExecute = true, Verb = "runas" });
                    // Adding the elevated process to the job may fail; the client is still tracked
                    // and monitored.
                    try { Nativo.AssignProcessToJobObject(job, p.Handle); } catch { }
                }
                jogos.Add(p);
                Log("Jogo iniciado pid " + p.Id);
                // The watcher is created once and then stays on; the timer starts, or keeps
                // running, for every new client.
                IniciarVigia();
                timerMonitor.Start();
                Status("Jogo aberto (" + jogos.Count + " de " + MaxClientes + "). Proteção ativa.", "Para abrir outro cliente (até " + MaxClientes + "), abra o Alvorio de novo pelo atalho.");
                // The form is hidden while playing; a monitor event, a signal on the named event
                // or the last client exiting shows it again.
                Hide();
            }
            catch (Exception ex)
            {
                Log("Falha ao abrir o jogo: " + ex);
                MessageBox.Show("Não foi possível abrir o jogo: " + ex.Message, "Alvorio", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            bJogar.Enabled = true;
        }

        void LimparJogos()
        {
            jogos.RemoveAll(delegate (Process p)
            {
                // A process whose state cannot be read is treated as exited and removed.
                try { return p.HasExited; } catch { return true; }
            });
        }

        void IniciarVigia()
        {
            // The watcher covers the whole folder tree and raises its events on thread-pool
            // threads, which only set violacaoArquivo.
            if (vigia != null) return;
            vigia = new FileSystemWatcher(Pasta);
            vigia.IncludeSubdirectories = true;
            vigia.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite;
            vigia.Changed += delegate (object s, FileSystemEventArgs e) { AvaliarMudanca(e.FullPath); };
            vigia.Created += delegate (object s, FileSystemEventArgs e) { AvaliarMudanca(e.FullPath); };
            vigia.Deleted += delegate (object s, FileSystemEventArgs e) { AvaliarMudanca(e.FullPath); };
            // A rename is judged under both the new and the old name, so renaming a protected file
            // away is caught as well.
            vigia.Renamed += delegate (object s, RenamedEventArgs e) { AvaliarMudanca(e.FullPath); AvaliarMudanca(e.OldFullPath); };
            vigia.EnableRaisingEvents = true;
        }
        /// <summary>
        /// Marks a change as tampering by path: listed "I" entries are allowed; listed "F" entries,
        /// anything under pack/ or lib/, non-cfg/inf files under miles/, and root files with a
        /// listed extension are flagged. For example, "pack/x.eix" unlisted is flagged, while
        /// "miles/a.cfg" and "screenshot/a.jpg" are not.
        /// </summary>
        void AvaliarMudanca(string full)
        {
            if (ModoDono) return; // pasta mestre é gravável mesmo
            if (!full.StartsWith(Pasta, StringComparison.OrdinalIgnoreCase)) return;
            string rel = Util.Normalizar(full.Substring(Pasta.Length));
            string ext = Path.GetExtension(rel).ToLowerInvariant();
            EntradaArquivo ent;
            if (porCaminho.TryGetValue(rel, out ent) && ent.Modo == "I") return; // arquivo gravável do manifesto; alteração legítima do jogo
            bool perigoso = ent != null && ent.Modo == "F";
            if (ent == null || ent.Modo != "F")
            {
                if (rel.StartsWith("pack/", StringComparison.OrdinalIgnoreCase) || rel.StartsWith("lib/", StringComparison.OrdinalIgnoreCase)) perigoso = true;
                else if (rel.StartsWith("miles/", StringComparison.OrdinalIgnoreCase) && ext != ".cfg" && ext != ".inf") perigoso = true;
                else if (!rel.Contains("/") && Array.IndexOf(ExtPerigosasRaiz, ext) >= 0) perigoso = true;
            }
            // Applied last, so the launcher's own temp and quarantine writes never count, even for
            // paths that matched above.
            if (rel.StartsWith("temp_v2/", StringComparison.OrdinalIgnoreCase) || rel.StartsWith("_quarentena/", StringComparison.OrdinalIgnoreCase)) perigoso = false;
            if (perigoso) violacaoArquivo = rel;
        }

        /// <summary>
        /// Runs every two seconds on the UI thread; the checks go in order (file change, then
        /// blocked programs and modules, then outside clients), and the first reason found ends the
        /// session.
        /// </summary>
        void Monitorar()
        {
            LimparJogos();
            string motivo = null;
            // Read-and-clear, so one change produces one report.
            if (violacaoArquivo != null) { motivo = "arquivo do jogo alterado com o jogo aberto: " + violacaoArquivo; violacaoArquivo = null; }
            if (motivo == null) motivo = ProcurarCheat(jogos);
            if (motivo == null) motivo = JogoForaDoLauncher();

            if (motivo != null)
            {
                Log("PROTECAO: " + motivo);
                foreach (Process p in jogos)
                    try { p.Kill(); p.WaitForExit(5000); } catch { }
                jogos.Clear();
                timerMonitor.Stop();
                Mostrar();
                MessageBox.Show("O jogo foi fechado pela proteção do Alvorio:\n\n" + motivo + "\n\nUso de hack = banimento.", "Alvorio", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Re-verification after a violation is complete, rehashing every file, since files
                // may have been changed.
                IniciarAtualizacao(true);
                return;
            }
            if (jogos.Count == 0)
            {
                timerMonitor.Stop();
                Mostrar();
                // When every client has exited normally, the window returns and a quick update
                // runs.
                IniciarAtualizacao(false);
            }
        }

        void Mostrar()
        {
            Show();
            WindowState = FormWindowState.Normal;
            Activate();
        }

        /// <summary>
        /// Finds Alvorio.bin processes this launcher does not track; those inside the launcher's
        /// job are adopted into jogos, and others are killed here. It always returns null, so its
        /// result never stops the session.
        /// </summary>
        string JogoForaDoLauncher()
        {
            HashSet<int> ids = new HashSet<int>(jogos.Select(delegate (Process p) { return p.Id; }));
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    // Tracked clients and the launcher itself are skipped.
                    if (ids.Contains(p.Id) || p.Id == Process.GetCurrentProcess().Id) continue;
                    string cam = Nativo.CaminhoProcesso(p.Id);
                    if (cam == null) continue;
                    if (!string.Equals(Path.GetFileName(cam), "Alvorio.bin", StringComparison.OrdinalIgnoreCase)) continue;

                    // processo do jogo dentro do job do launcher (filho do jogo): reconhece e deixa rodar;
                    // processo alheio é fechado
                    bool dentroDoJob = false;
                    // A process is adopted only when the job query succeeds and reports it inside
                    // the job; adopting it puts it under the module and debugger checks too.
                    if (job != IntPtr.Zero && Nativo.IsProcessInJob(p.Handle, job, out dentroDoJob) && dentroDoJob)
                    {
                        jogos.Add(p); ids.Add(p.Id);
                        Log("Processo filho do jogo reconhecido pid " + p.Id);
                        continue;
                    }
                    Log("Jogo aberto por fora: pid " + p.Id + " caminho " + cam);
                    try { p.Kill(); } catch { }
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Returns a reason string or null; checks process names and executable version info, then
        /// visible window titles, then, for the given clients, debuggers and loaded modules.
        /// </summary>
        string ProcurarCheat(List<Process> jogosAbertos)
        {
            // A local copy, since a pass on the worker thread sets the field to null while it
            // loads the manifest again.
            Manifesto man = this.man;
            if (man == null) return null;
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    string nome = p.ProcessName.ToLowerInvariant();
                    // Process names are lower-cased before matching the blocked list.
                    if (man.ProcessosBloqueados.Contains(nome)) return "programa proibido: " + p.ProcessName;
                    string cam = Nativo.CaminhoProcesso(p.Id);
                    if (cam == null) continue;
                    // Executables under the Windows folder are not inspected by version info.
                    if (cam.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.Windows), StringComparison.OrdinalIgnoreCase)) continue;
                    string info = InfoExe(cam);
                    if (info == null) continue;
                    foreach (string b in man.JanelasBloqueadas)
                        if (info.Contains(b)) return "programa proibido: " + Path.GetFileName(cam);
                }
                catch { }
            }
            string achou = null;
            // Returning false from the callback stops the window scan at the first match.
            Nativo.EnumWindows(delegate (IntPtr h, IntPtr l)
            {
                if (!Nativo.IsWindowVisible(h)) return true;
                StringBuilder sb = new StringBuilder(256);
                if (Nativo.GetWindowText(h, sb, 256) <= 0) return true;
                string t = sb.ToString().ToLowerInvariant();
                foreach (string b in man.JanelasBloqueadas)
                    if (t.Contains(b)) { achou = "janela proibida: " + sb; return false; }
                return true;
            }, IntPtr.Zero);
            if (achou != null) return achou;
            if (jogosAbertos != null)
            {
                foreach (Process p in jogosAbertos)
                {
                    try
                    {
                        bool dbg = false;
                        // A debugger attached to any client ends the session.
                        if (Nativo.CheckRemoteDebuggerPresent(p.Handle, ref dbg) && dbg) return "depurador conectado ao jogo";
                        // Refresh so the module list includes modules loaded since the last tick.
                        p.Refresh();
                        foreach (ProcessModule m in p.Modules)
                        {
                            string cam = m.FileName;
                            string nomeModulo = Path.GetFileName(cam).ToLowerInvariant();
                            foreach (string b in man.ModulosBloqueados)
                                if (nomeModulo.Contains(b)) return "módulo proibido injetado no jogo: " + nomeModulo;
                            // A module loaded from inside the game folder must be a manifest
                            // entry, unless owner mode is on.
                            if (cam.StartsWith(Pasta + "\\", StringComparison.OrdinalIgnoreCase))
                            {
                                string rel = Util.Normalizar(cam.Substring(Pasta.Length));
                                if (!porCaminho.ContainsKey(rel) && !ModoDono) return "DLL estranha carregada no jogo: " + rel;
                            }
                        }
                    }
                    catch { }
                }
            }
            return null;
        }

        // bloco de informação de versão do exe (ProductName/FileDescription/OriginalFilename),
        // calculado uma vez por caminho: nomes trocados por renomear o .exe aparecem aqui
        readonly Dictionary<string, string> infoCache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Returns the lower-cased version fields joined by "|", cached per path; a failure caches
        /// "" so a file that cannot be read is not retried on each two-second tick.
        /// </summary>
        string InfoExe(string cam)
        {
            string r;
            if (infoCache.TryGetValue(cam, out r)) return r;
            try
            {
                FileVersionInfo vi = FileVersionInfo.GetVersionInfo(cam);
                r = ((vi.ProductName ?? "") + "|" + (vi.FileDescription ?? "") + "|" + (vi.OriginalFilename ?? "") + "|" + (vi.InternalName ?? "") + "|" + (vi.CompanyName ?? "")).ToLowerInvariant();
            }
            catch { r = ""; }
            infoCache[cam] = r;
            return r;
        }
    }
}
