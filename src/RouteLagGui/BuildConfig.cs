/*
 * Compile-time constants read by the other code: the bootstrap window uses ApiUrl as its default
 * server base, Versao in its User-Agent header, and ChavePublicaXml to verify the server's RSA
 * signature before downloading.
 */
namespace DraviTix
{
    /// <summary>Configuração fixa de quem compilou. Versão do app e chave pública de verificação.</summary>
    internal static class BuildConfig
    {
        public const string ApiUrl          = "https://update-server.example";
        public const string Versao          = "1.0.26";
        public const string Email           = "suporte@mail.example";
        /// <summary>
        /// Holds only a public modulus and exponent, so it can verify signatures but cannot create
        /// them.
        /// </summary>
        public const string ChavePublicaXml = "<RSAKeyValue><Modulus>uICDZ83PcCkoDkkO/1YUZCWiL78xXVWXH8d5qYy/C8jw+5fBIJColCkx5hWx1l3XwD1mokMk8Ltr/mGa3SLSy2yjefuuzEKbT4G225iT2tnHVB/uaJJUfjPdJGAOLj03ZpEg8CtTTGWQA4iga1XXaFhgkvVVlYkr6ZWI5NMEpubf+TJIB5oR7SdTSlEtIJRZBa9QjU3pj4Y1MZuPvasnnJVAPsh2B7Fx906BdG3L3Ha1YVb+gZplWdQnmrbajrZExJ1K7ScCs3EZaMI3HWEXXMiucvQCCV/WWrK+EFT85NtFT2zM4KcoFB7dGgKcvYhdLWRZfrNdC/yqMIOH5CpiXQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        public const string DiscordClientId = "";
    }
}
