/*
 * Shared dark palette and styling helpers for the WinForms screens. Logo loads the embedded
 * logo.png resource once and caches it, falling back to a logo.png next to the executable.
 * EstilizarBotao maps an EstiloBotao value to flat-button colours. CorPing and CorUso turn latency
 * and usage numbers into green, amber or red.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

namespace DraviTix
{
    internal static class Theme
    {
        // Paleta escura.
        public static readonly Color Fundo      = Color.FromArgb( 9,  12,  19);
        public static readonly Color Painel     = Color.FromArgb(16,  21,  32);
        public static readonly Color PainelClaro= Color.FromArgb(25,  32,  48);
        public static readonly Color Borda      = Color.FromArgb(40,  52,  76);
        public static readonly Color Azul       = Color.FromArgb(32, 156, 255);
        public static readonly Color AzulClaro  = Color.FromArgb(96, 196, 255);
        public static readonly Color AzulEscuro = Color.FromArgb(12,  72, 150);
        public static readonly Color Verde      = Color.FromArgb(118,222,  40);
        public static readonly Color VerdeEscuro= Color.FromArgb( 56, 130,  20);
        public static readonly Color Texto      = Color.FromArgb(234, 240, 248);
        public static readonly Color TextoSuave = Color.FromArgb(142, 156, 178);
        public static readonly Color Alerta     = Color.FromArgb(246, 182,  40);
        public static readonly Color Vermelho   = Color.FromArgb(244,  76,  76);
        public static readonly Color Roxo       = Color.FromArgb(178, 120, 255);
        public static readonly Color Laranja    = Color.FromArgb(255, 140,  50);

        /// <summary>
        /// Shared cache; it stays null while neither source loads, so each later call retries both.
        /// </summary>
        private static Image _logo;

        public static Image Logo()
        {
            if (_logo != null) return _logo;
            try
            {
                var asm = System.Reflection.Assembly.GetExecutingAssembly();
                Stream s = asm.GetManifestResourceStream("DraviTix.logo.png");
                // The stream is kept open because GDI+ needs an Image's source stream to live as
                // long as the image.
                if (s != null) { _logo = Image.FromStream(s); return _logo; }
            }
            catch { }
            try
            {
                string p = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "logo.png");
                // Image.FromFile keeps the file locked for as long as the cached image exists.
                if (File.Exists(p)) _logo = Image.FromFile(p);
            }
            catch { }
            return _logo;
        }

        /// <summary>Bytes do logotipo embutido.</summary>
        public static byte[] LogoPng()
        {
            try
            {
                var asm = System.Reflection.Assembly.GetExecutingAssembly();
                using (Stream s = asm.GetManifestResourceStream("DraviTix.logo.png"))
                using (var ms = new MemoryStream())
                {
                    // Returns null when the resource is absent; unlike Logo it has no disk
                    // fallback and no cache, so every call copies the bytes anew.
                    if (s == null) return null;
                    s.CopyTo(ms); return ms.ToArray();
                }
            }
            catch { return null; }
        }

        public static void EstilizarBotao(Button b, EstiloBotao estilo)
        {
            b.FlatStyle = FlatStyle.Flat;
            b.FlatAppearance.BorderSize = 1;
            b.Cursor = Cursors.Hand;
            b.Height = 38;
            b.UseVisualStyleBackColor = false;
            Color fundo, borda, mouse;
            bool negrito = true;
            // Each style sets background, border and hover colour, and pressed uses the hover
            // colour. Normal and any undefined enum value fall to the default branch, the only one
            // with regular weight.
            switch (estilo)
            {
                case EstiloBotao.Azul:
                    fundo = Azul; borda = AzulClaro; mouse = AzulClaro; b.ForeColor = Color.White; break;
                case EstiloBotao.Verde:
                    fundo = Verde; borda = Verde; mouse = Color.FromArgb(146,240,70); b.ForeColor = Color.Black; break;
                case EstiloBotao.Perigo:
                    fundo = Color.FromArgb(70,24,28); borda = Vermelho; mouse = Color.FromArgb(100,30,34); b.ForeColor = Texto; break;
                default:
                    fundo = PainelClaro; borda = Borda; mouse = Color.FromArgb(36,46,68); b.ForeColor = Texto; negrito = false; break;
            }
            b.BackColor = fundo;
            b.FlatAppearance.BorderColor = borda;
            b.FlatAppearance.MouseOverBackColor = mouse;
            b.FlatAppearance.MouseDownBackColor = mouse;
            b.Font = new Font("Segoe UI", 10F, negrito ? FontStyle.Bold : FontStyle.Regular);
        }

        /// <summary>Faixa superior com um degradê azul-verde discreto.</summary>
        public static void PintarCabecalho(Graphics g, int largura)
        {
            // Math.Max keeps the brush rectangle at least 1 pixel wide, because a zero-width
            // gradient rectangle throws; the fill itself still uses the raw width.
            using (var br = new LinearGradientBrush(new Rectangle(0, 0, Math.Max(1, largura), 4), Azul, Verde, LinearGradientMode.Horizontal))
                g.FillRectangle(br, 0, 0, largura, 4);
        }

        public static Color Mistura(Color a, Color b, double f)
        {
            // Clamping f to 0–1 keeps the result between the two colours, e.g. R from 0 to 200 at
            // f 0.25 gives 50. Alpha is not blended, so the result is opaque.
            f = Math.Max(0, Math.Min(1, f));
            return Color.FromArgb((int)(a.R + (b.R - a.R) * f), (int)(a.G + (b.G - a.G) * f), (int)(a.B + (b.B - a.B) * f));
        }

        public static Color CorPing(int ms)
        {
            // A negative value means no reply and shows red. Up to 60 shows green, 61–120 amber
            // and above that red, e.g. 90 gives Alerta.
            if (ms < 0) return Vermelho;
            if (ms <= 60) return Verde;
            if (ms <= 120) return Alerta;
            return Vermelho;
        }

        public static Color CorUso(int pct)
        {
            // A negative value means unknown and uses muted text. Below 80 shows green, 80–92
            // amber and 93 or more red.
            if (pct < 0) return TextoSuave;
            if (pct < 80) return Verde;
            if (pct < 93) return Alerta;
            return Vermelho;
        }
    }

    internal enum EstiloBotao { Normal, Azul, Verde, Perigo }
}
