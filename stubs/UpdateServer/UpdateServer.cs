// Stand-in do servidor de atualização (BuildConfig.ApiUrl), só para rodar e testar nesta máquina.
// Responde o que o StubForm pede: GET /update e GET /download. Não assina nada e não guarda chave:
// repassa a assinatura do arquivo que recebe, tal como veio do publicador.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace DraviTix.Stubs
{
    internal static class UpdateServerProgram
    {
        // uso: UpdateServer.exe <porta> [<instalador> <versão> <arquivo-sig>]
        private static void Main(string[] args)
        {
            if (args.Length != 1 && args.Length != 4) { Console.Error.WriteLine("uso: UpdateServer.exe <porta> [<instalador> <versão> <arquivo-sig>]"); Environment.Exit(2); }
            var srv = args.Length == 4 ? new UpdateServer(int.Parse(args[0]), args[1], args[2], args[3]) : new UpdateServer(int.Parse(args[0]));
            Console.WriteLine("Servidor de atualização em " + srv.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    internal class UpdateServer : IDisposable
    {
        private readonly HttpListener _http = new HttpListener();
        private readonly string _instalador, _versao = "0.0.0", _sha256 = "", _sig = "";

        public string Url { get; }

        /// <summary>Sem instalador: nada publicado.</summary>
        public UpdateServer(int porta, string instalador = null, string versao = null, string arquivoSig = null)
        {
            if (instalador != null)
            {
                _instalador = instalador; _versao = versao; _sig = File.ReadAllText(arquivoSig).Trim();
                using (var sha = SHA256.Create()) _sha256 = BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(instalador))).Replace("-", "").ToLowerInvariant();
            }
            Url = "http://127.0.0.1:" + porta + "/";
            _http.Prefixes.Add(Url); _http.Start();
            new Thread(Atender) { IsBackground = true }.Start();
        }

        private void Atender()
        {
            while (_http.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _http.GetContext(); } catch { return; }
                try { Responder(ctx.Request, ctx.Response); } catch { } finally { ctx.Response.Close(); }
            }
        }

        private void Responder(HttpListenerRequest req, HttpListenerResponse resp)
        {
            string caminho = req.HttpMethod == "GET" ? req.Url.AbsolutePath : "";
            if (caminho == "/update")
            {
                var json = new JavaScriptSerializer().Serialize(new Dictionary<string, string> { { "version", _versao }, { "sha256", _sha256 }, { "sig", _sig } });
                Enviar(resp, "application/json", Encoding.UTF8.GetBytes(json));
            }
            else if (caminho == "/download" && _instalador != null) Enviar(resp, "application/octet-stream", File.ReadAllBytes(_instalador));
            else resp.StatusCode = 404;
        }

        private static void Enviar(HttpListenerResponse resp, string tipo, byte[] dados)
        {
            resp.ContentType = tipo; resp.ContentLength64 = dados.Length;
            resp.OutputStream.Write(dados, 0, dados.Length);
        }

        public void Dispose() { _http.Close(); }
    }
}
