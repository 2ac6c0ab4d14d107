/*
 * Factory methods that return WinForms controls already styled with Theme colours and Segoe UI, so
 * screens only need to set position and size. Ms formats a latency value for display.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DraviTix
{
    internal static class Ui
    {
        public static Label Rotulo(string texto, float tamanho, bool negrito, Color cor)
        {
            // AutoSize is off, so the caller must set bounds or the label keeps its default size.
            return new Label
            {
                Text = texto,
                Font = new Font("Segoe UI", tamanho, negrito ? FontStyle.Bold : FontStyle.Regular),
                ForeColor = cor,
                BackColor = Color.Transparent,
                AutoSize = false,
            };
        }

        public static Button Botao(string texto, EstiloBotao estilo)
        {
            var b = new Button { Text = texto };
            Theme.EstilizarBotao(b, estilo);
            return b;
        }

        /// <summary>Cartão com fundo e uma borda fina, que serve de contêiner visual.</summary>
        public static Panel Cartao()
        {
            var p = new Panel { BackColor = Theme.Painel };
            // Redrawn on every paint; subtracting one from width and height keeps the 1-pixel
            // border inside the client area.
            p.Paint += (s, e) =>
            {
                var panel = (Panel)s;
                using (var pen = new Pen(Theme.Borda))
                    e.Graphics.DrawRectangle(pen, 0, 0, panel.Width - 1, panel.Height - 1);
            };
            return p;
        }

        public static CheckBox Marca(string texto)
        {
            return new CheckBox
            {
                Text = texto,
                Font = new Font("Segoe UI", 10.5F, FontStyle.Bold),
                ForeColor = Theme.Texto,
                BackColor = Color.Transparent,
                Cursor = Cursors.Hand,
            };
        }

        public static PictureBox Logo(int tam)
        {
            return new PictureBox
            {
                Image = Theme.Logo(),
                SizeMode = PictureBoxSizeMode.Zoom,
                BackColor = Color.Transparent,
                Size = new Size(tam, tam),
            };
        }

        public static string Ms(int ms)
        {
            // -1 shows as lost, any other negative value as a dash, and zero or more as a number,
            // e.g. 42 ms.
            if (ms == -1) return "perdido";
            if (ms < 0) return "—";
            return ms + " ms";
        }
    }
}
