/*
 * These tests point StubForm at a local UpdateServer on a free loopback port and check what it
 * shows with no server, with nothing published and with a signature made by another key, then call
 * its private helpers by reflection to check the download. Mostrar sets the process-wide
 * DRAVITIX_API_URL variable before building each form, and the assembly attribute below runs the
 * tests one at a time so forms can't read each other's address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DraviTix.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DraviTix.Tests
{
    public class StubFormTests
    {
        /// <summary>
        /// Binding port 0 makes the system pick a free port; the listener is stopped at once, so
        /// the port is free at return but not reserved.
        /// </summary>
        private static int PortaLivre()
        {
            var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
            int porta = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); return porta;
        }

        private static void Esperar(Func<bool> cond)
        {
            var t = Stopwatch.StartNew();
            // Application.DoEvents lets the form's queued UI work run on this thread while
            // polling, for at most 30 seconds; the final assert makes a timeout fail with "tempo
            // esgotado".
            while (!cond() && t.Elapsed.TotalSeconds < 30) { Application.DoEvents(); Thread.Sleep(20); }
            Assert.True(cond(), "tempo esgotado");
        }

        /// <summary>Mostra o StubForm apontado para a porta e espera a falha, com "Tentar de novo" à vista.</summary>
        private static StubForm Mostrar(int porta, out Label passo, out Button tentar)
        {
            Environment.SetEnvironmentVariable("DRAVITIX_API_URL", "http://127.0.0.1:" + porta);
            var form = new StubForm();
            // Controls are found by their starting text before Show, while the label still reads
            // "Conferindo a versão..."; Single throws if no control or more than one matches.
            passo = form.Controls.OfType<Label>().Single(l => l.Text == "Conferindo a versão...");
            // The local copy exists because a lambda can't capture an out parameter, and Esperar
            // below needs one.
            var botao = tentar = form.Controls.OfType<Button>().Single(b => b.Text == "Tentar de novo");
            form.Show();
            Esperar(() => botao.Visible);
            Assert.Equal(Theme.Alerta, passo.ForeColor);
            return form;
        }

        private static string Falha(int porta)
        {
            // The form is disposed right after its failure text is read.
            using (Mostrar(porta, out var passo, out _)) return passo.Text;
        }

        private static object Privado(string metodo, params object[] args)
        {
            // Only non-public static methods are found; an unknown name gives null from GetMethod,
            // so Invoke then throws.
            return typeof(StubForm).GetMethod(metodo, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void JanelaSemServidorMostraSemInternetETentarDeNovoRefazAConferencia()
        {
            // Nothing listens on this fresh port, which the form reports as "Sem internet".
            using (var form = Mostrar(PortaLivre(), out var passo, out var tentar))
            {
                Assert.Equal("LorviRo RouteLag", form.Text);
                Assert.NotNull(form.Controls.OfType<PictureBox>().Single().Image);
                Assert.Contains(form.Controls.OfType<Label>(), l => l.Text == "Baixando a versão mais recente...");
                Assert.Single(form.Controls.OfType<ProgressBar>());
                Assert.Equal("Sem internet. Conecte o PC à internet e tente de novo.\nO instalador precisa baixar a versão atual do programa.", passo.Text);

                // PerformClick runs the handler on this thread, so the button is already hidden
                // and the text reset before waiting again.
                tentar.PerformClick();
                Assert.False(tentar.Visible);
                Assert.Equal("Conferindo a versão...", passo.Text);
                Esperar(() => tentar.Visible);
                Assert.StartsWith("Sem internet.", passo.Text);
            }
        }

        [Fact]
        public void NadaPublicadoOuAssinaturaQueNaoEDoAutorParaAntesDeBaixar()
        {
            int porta = PortaLivre();
            // With no installer the server answers /update with version "0.0.0" and empty sha256
            // and sig.
            using (new UpdateServer(porta))
                Assert.Equal("Ainda não há uma versão publicada. Tente mais tarde.", Falha(porta));

            // assinatura RSA de verdade do texto certo, mas com uma chave que não é a do BuildConfig
            string versao = "9.8." + porta, instalador = Path.GetTempFileName(), sig = Path.GetTempFileName();
            // The installer's save path is deleted first, so the check at the end shows the form
            // refused before writing anything.
            string destino = Path.Combine(Path.GetTempPath(), "LorviRo RouteLag Setup " + versao + ".exe");
            File.WriteAllBytes(instalador, new byte[] { 1, 2, 3 }); File.Delete(destino);
            // The signed text has the form "PRL-UPD|version|hash", with the hash taken by the
            // form's own Sha256Hex.
            string texto = "PRL-UPD|" + versao + "|" + Privado("Sha256Hex", File.ReadAllBytes(instalador));
            // A new 2048-bit key pair is made here, so the signature is valid but verifies only
            // against this key.
            using (var rsa = new RSACryptoServiceProvider(2048))
                File.WriteAllText(sig, Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(texto), "SHA256")));
            using (new UpdateServer(porta, instalador, versao, sig))
                Assert.Equal("A resposta do servidor não foi reconhecida. Tente de novo.", Falha(porta));
            Assert.False(File.Exists(destino));
        }

        [Fact]
        public void BaixarTrazOInstaladorComOHashAnunciadoEFalhaSemNadaPublicado()
        {
            int porta = PortaLivre();
            string instalador = Path.GetTempFileName(), sig = Path.GetTempFileName(), destino = Path.GetTempFileName();
            // Seed 7 gives the same 300000 bytes on every run.
            var dados = new byte[300000]; new Random(7).NextBytes(dados);
            // The signature file's content doesn't matter here because the test calls Baixar
            // directly.
            File.WriteAllBytes(instalador, dados); File.WriteAllText(sig, "c2ln");
            using (var srv = new UpdateServer(porta, instalador, "2.0.0", sig))
            {
                var info = (Dictionary<string, object>)Privado("PedirJson", srv.Url + "update");
                // ultimo keeps the last progress value, which must reach 100.
                int ultimo = -1; Action<int> progresso = p => ultimo = p;
                Assert.True((bool)Privado("Baixar", srv.Url + "download", destino, progresso));
                Assert.Equal(100, ultimo);
                // The hash advertised by /update must match the hash of the downloaded bytes.
                Assert.Equal(info["sha256"], Privado("Sha256Hex", File.ReadAllBytes(destino)));
            }
            // The same port is reused after the first server is disposed; with nothing published
            // /download gives 404 and Baixar must return false.
            using (var srv = new UpdateServer(porta))
                Assert.False((bool)Privado("Baixar", srv.Url + "download", destino, null));
        }
    }
}
