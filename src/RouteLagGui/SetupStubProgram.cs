/*
 * Small bootstrap installer that fetches the current release. The window's Shown event starts a
 * background thread, which reads version, SHA-256 and signature from /update, checks the signature
 * against the built-in public key, downloads /download to the temp folder, compares the file's
 * hash and launches it. The worker touches controls only through NaTela. Every failure path goes
 * through Falhou, which clears _ocupado and reveals the retry button.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Web.Script.Serialization;

namespace DraviTix
{
    internal static class SetupStubProgram
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Enables TLS 1.2 and 1.1 for HttpWebRequest, replacing the protocol set the process
            // started with.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
            Application.Run(new StubForm());
        }
    }

    /// <summary>Mini-instalador: pede a versão atual ao servidor, baixa o instalador completo
    /// e abre.</summary>
    internal class StubForm : Form
    {
        private readonly Label _passo;
        private readonly ProgressBar _barra;
        private readonly Button _tentar;
        /// <summary>
        /// Set by Iniciar and cleared only by Falhou on the UI thread; after success it stays set
        /// while the form closes.
        /// </summary>
        private bool _ocupado;

        public StubForm()
        {
            Text = "LorviRo RouteLag";
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false; ClientSize = new Size(520, 280);
            BackColor = Theme.Fundo; ForeColor = Theme.Texto; Font = new Font("Segoe UI", 10F);

            var logo = Ui.Logo(72); logo.Location = new Point(24, 24);
            var titulo = new Label { Text = "LorviRo RouteLag", Font = new Font("Segoe UI", 16F, FontStyle.Bold), ForeColor = Theme.Texto, BackColor = Color.Transparent };
            titulo.SetBounds(110, 36, 380, 32);
            var sub = new Label { Text = "Baixando a versão mais recente...", ForeColor = Theme.TextoSuave, BackColor = Color.Transparent };
            sub.SetBounds(110, 72, 380, 24);

            _barra = new ProgressBar(); _barra.SetBounds(24, 130, 472, 22);
            _passo = new Label { Text = "Conferindo a versão...", ForeColor = Theme.TextoSuave, BackColor = Color.Transparent };
            _passo.SetBounds(24, 162, 472, 44);
            _tentar = Ui.Botao("Tentar de novo", EstiloBotao.Azul); _tentar.SetBounds(180, 220, 160, 40);
            _tentar.Visible = false;
            // Guards against two overlapping workers; the button is also hidden while one runs.
            _tentar.Click += (s, e) => { if (!_ocupado) Iniciar(); };

            Controls.AddRange(new Control[] { logo, titulo, sub, _barra, _passo, _tentar });
            // Starting on Shown rather than in the constructor means the window handle exists
            // before the worker calls BeginInvoke.
            Shown += (s, e) => Iniciar();
        }

        private void Iniciar()
        {
            _ocupado = true; _tentar.Visible = false; _barra.Value = 0;
            _passo.Text = "Conferindo a versão..."; _passo.ForeColor = Theme.TextoSuave;
            new Thread(BaixarEInstalar) { IsBackground = true }.Start();
        }

        /// <summary>
        /// BeginInvoke can throw when the form is closing or disposed mid-call; swallowing that
        /// lets the worker end quietly after the user closed the window.
        /// </summary>
        private void NaTela(Action a) { if (!IsDisposed) { try { BeginInvoke(a); } catch { } } }

        private void BaixarEInstalar()
        {
            try
            {
                // When set, the DRAVITIX_API_URL environment variable overrides the built-in
                // server; trimming the trailing slash keeps paths like /update from doubling it.
                string api = Environment.GetEnvironmentVariable("DRAVITIX_API_URL") ?? BuildConfig.ApiUrl;
                string baseUrl = api.TrimEnd('/');

                var info = PedirJson(baseUrl + "/update");
                if (info == null) { Falhou("Sem internet. Conecte o PC à internet e tente de novo.\nO instalador precisa baixar a versão atual do programa."); return; }

                // o servidor distribui um PONTEIRO: a versão + hash + assinatura do instalador.
                string versao = Texto(info, "version"), sha256 = Texto(info, "sha256"), sig = Texto(info, "sig");
                // Any empty field, or the version 0.0.0, is treated as nothing published yet.
                if (versao.Length == 0 || sha256.Length == 0 || sig.Length == 0 || versao == "0.0.0")
                { Falhou("Ainda não há uma versão publicada. Tente mais tarde."); return; }

                // confere a assinatura ANTES de baixar o instalador
                if (!AssinaturaOk("PRL-UPD|" + versao + "|" + sha256, sig))
                { Falhou("A resposta do servidor não foi reconhecida. Tente de novo."); return; }

                NaTela(() => _passo.Text = "Baixando a versão " + versao + "...");
                // The file name includes the version, so retrying the same version overwrites the
                // earlier download through File.Create.
                string destino = Path.Combine(Path.GetTempPath(), "LorviRo RouteLag Setup " + versao + ".exe");
                // Clamped to 0–100 because ProgressBar.Value throws outside its range; no progress
                // is reported when the server sends no Content-Length.
                if (!Baixar(baseUrl + "/download", destino, p => NaTela(() => _barra.Value = Math.Max(0, Math.Min(100, p)))))
                { Falhou("Não foi possível baixar o programa. Confira a internet e tente de novo."); return; }

                // confere se o que baixou é o que foi assinado
                string hashBaixado = Sha256Hex(File.ReadAllBytes(destino));
                // Case is ignored because Sha256Hex emits lowercase while the signed hash may use
                // either case; only a match ties the file to the signed message.
                if (!hashBaixado.Equals(sha256, StringComparison.OrdinalIgnoreCase))
                {
                    // A mismatching file is removed so it is not left ready to open in the temp
                    // folder.
                    try { File.Delete(destino); } catch { }
                    Falhou("O arquivo baixado não confere. Tente de novo."); return;
                }

                NaTela(() => { _passo.Text = "Abrindo o instalador..."; _barra.Value = 100; });
                // The installer is launched through the shell, and the window closes at once
                // without waiting for it.
                System.Diagnostics.Process.Start(destino);
                NaTela(() => Close());
            }
            catch (Exception ex)
            {
                // Catches errors outside the helpers, such as reading the file or starting the
                // process; the helpers report failure as null or false.
                Falhou("Não foi possível continuar: " + ex.Message);
            }
        }

        private void Falhou(string msg)
        {
            NaTela(() => { _ocupado = false; _passo.Text = msg; _passo.ForeColor = Theme.Alerta; _tentar.Visible = true; });
        }

        /// <summary>
        /// Returns null on a network error, a non-success HTTP status, a parse error, or a JSON top
        /// level that is not an object, so the caller sees a single failure case.
        /// </summary>
        private static Dictionary<string, object> PedirJson(string url)
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(url);
                req.Timeout = 20000; req.UserAgent = "DraviTix-Setup/" + BuildConfig.Versao;
                using (var resp = (HttpWebResponse)req.GetResponse())
                using (var s = resp.GetResponseStream())
                using (var sr = new StreamReader(s, Encoding.UTF8))
                    return new JavaScriptSerializer().DeserializeObject(sr.ReadToEnd()) as Dictionary<string, object>;
            }
            catch { return null; }
        }

        /// <summary>
        /// Streams the body in 80 KB chunks and reports bytes read times 100 divided by
        /// Content-Length, e.g. 40960 of 163840 bytes gives 25. Returns false on any exception.
        /// </summary>
        private static bool Baixar(string url, string destino, Action<int> progresso)
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(url);
                req.Timeout = 120000; req.ReadWriteTimeout = 120000;
                req.UserAgent = "DraviTix-Setup/" + BuildConfig.Versao;
                using (var resp = (HttpWebResponse)req.GetResponse())
                using (var s = resp.GetResponseStream())
                using (var fs = File.Create(destino))
                {
                    long total = resp.ContentLength, lido = 0; byte[] buf = new byte[81920]; int n;
                    while ((n = s.Read(buf, 0, buf.Length)) > 0)
                    {
                        fs.Write(buf, 0, n); lido += n;
                        if (total > 0 && progresso != null) progresso((int)(lido * 100 / total));
                    }
                }
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Checks an RSA PKCS#1 SHA-256 signature over the UTF-8 bytes of texto, e.g.
        /// PRL-UPD|1.2.0|ab12 for version 1.2.0 and hash ab12, so changing either field breaks it.
        /// Bad base64 or key XML yields false.
        /// </summary>
        private static bool AssinaturaOk(string texto, string assinaturaB64)
        {
            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.PersistKeyInCsp = false; rsa.FromXmlString(BuildConfig.ChavePublicaXml);
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(texto), "SHA256",
                        Convert.FromBase64String(assinaturaB64));
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// A null dictionary, a missing key or a null value yields an empty string, which
        /// BaixarEInstalar treats as unpublished.
        /// </summary>
        private static string Texto(Dictionary<string, object> d, string k)
        {
            object v; return d != null && d.TryGetValue(k, out v) && v != null ? Convert.ToString(v) : "";
        }

        /// <summary>
        /// Two lowercase hex characters per byte, so a SHA-256 digest becomes 64 characters.
        /// </summary>
        private static string Sha256Hex(byte[] dados)
        {
            using (var sha = SHA256.Create())
            {
                byte[] h = sha.ComputeHash(dados);
                var sb = new StringBuilder(h.Length * 2);
                for (int i = 0; i < h.Length; i++) sb.Append(h[i].ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
