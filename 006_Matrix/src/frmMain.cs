/*
 * Animates falling columns of random characters on a black, maximized window. Each of the 201 rows
 * of sSymbols is one column: element 0 is the head, which holds position, timing and trail length,
 * and the elements after it are trail cells, each with a Y position, a character and a precomputed
 * fade color. Form1_Load seeds every column once. Each timer tick then draws all columns into an
 * off-screen bitmap, moves the columns whose delay has elapsed, reseeds those that have fallen
 * past the bottom, and copies the bitmap to the window. The Graphics objects and bitmap created at
 * load are shared with the tick and released when the form closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Matrix
{
	public class frmMain : Form
	{
		[AccessedThroughProperty("tmrMain")]
		private Timer _tmrMain;

		private const int MAX_SYMBOLS = 200;
		private const int FONT_SIZE = 10;
		private const int MAX_TRAIL = 50;
		private const int MIN_TRAIL = 5;
		private const int MAX_DELAY = 20;
		private const int MIN_DELAY = 0;

		/// <summary>
		/// Rows run from 0 to MAX_SYMBOLS, one per column; element 0 of a row is the head and
		/// elements 1 to m_Trail-1 are its trail.
		/// </summary>
		private SYMBOL[,] sSymbols;
		private Font fFont;
		private Graphics gGraphics;
		private Graphics gBuffer;
		private Bitmap bBuffer;
		/// <summary>
		/// iCount and iTrail are loop counters kept as fields and reused by both Form1_Load and
		/// tmrMain_Tick.
		/// </summary>
		private int iCount;
		private int iTrail;
		private IContainer components;

		[STAThread]
		public static void Main()
		{
			Application.Run(new frmMain());
		}

		internal virtual Timer tmrMain
		{
			get
			{
				return _tmrMain;
			}
			// Replacing the timer moves the Tick subscription to the new one, so the assignment in
			// InitializeComponent is what connects tmrMain_Tick.
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				if (_tmrMain != null)
				{
					_tmrMain.Tick -= tmrMain_Tick;
				}
				_tmrMain = value;
				if (_tmrMain != null)
				{
					_tmrMain.Tick += tmrMain_Tick;
				}
			}
		}

		public frmMain()
		{
			Closed += frmMain_Closed;
			Load += this.Form1_Load;
			sSymbols = new SYMBOL[MAX_SYMBOLS + 1, MAX_TRAIL + 1];
			fFont = new Font("Tahoma", (float)FONT_SIZE);
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		[System.Diagnostics.DebuggerStepThrough()]
		private void InitializeComponent()
		{
			this.components = new Container();
			this.tmrMain = new Timer(this.components);
			this.tmrMain.Enabled = true;
			this.tmrMain.Interval = 1;
			this.AutoScaleBaseSize = new Size(14, 34);
			this.BackColor = Color.Black;
			this.ClientSize = new Size(567, 476);
			this.Font = new Font("Symbol", 20.25f, FontStyle.Regular, GraphicsUnit.Point, Convert.ToByte(2));
			this.ForeColor = Color.Lime;
			this.Name = "frmMain";
			this.Text = "Form1";
			this.WindowState = FormWindowState.Maximized;
		}

		private void Form1_Load(object sender, System.EventArgs e)
		{
			float intensity;
			float increment;

			intensity = 255;
			increment = 255f / MAX_TRAIL;

			gGraphics = this.CreateGraphics();
			// Frames are drawn into this bitmap and reach the window only through the single
			// DrawImage at the end of each tick.
			bBuffer = new Bitmap(this.Width, this.Height, gGraphics);
			gBuffer = Graphics.FromImage(bBuffer);

			iCount = 0;

			do // Initialize arrays with random values
			{
				// Rounding Rnd()*(Width/10) to a whole number and multiplying by FONT_SIZE snaps X
				// to a 10-pixel grid. Y starts between -Height and 0, above the window, so columns
				// enter at staggered times.
				sSymbols[iCount, 0].m_X = (int)Math.Round(Microsoft.VisualBasic.VBMath.Rnd() * (this.Width / 10.0)) * FONT_SIZE;
				sSymbols[iCount, 0].m_Y = (int)Math.Round(Microsoft.VisualBasic.VBMath.Rnd() * -this.Height);
				sSymbols[iCount, 0].m_Char = (int)Math.Round(Microsoft.VisualBasic.VBMath.Rnd() * 255);
				sSymbols[iCount, 0].m_Delay = (int)Math.Round(Microsoft.VisualBasic.VBMath.Rnd() * (MAX_DELAY + 1) + MIN_DELAY);
				sSymbols[iCount, 0].m_Trail = (int)Math.Round(Microsoft.VisualBasic.VBMath.Rnd() * (MAX_TRAIL - MIN_TRAIL + 1) + MIN_TRAIL);

				for (iTrail = 0; iTrail <= sSymbols[iCount, 0].m_Trail - 1; iTrail++)
					sSymbols[iCount, iTrail].m_Char = (int)Math.Round(Microsoft.VisualBasic.VBMath.Rnd() * 255);

				// Each trail cell sits FONT_SIZE pixels above the previous one, and its m_Trail
				// stores an ARGB color whose green fades from 255 toward 0, with blue at a third
				// of it. Example: a trail of 5 gives a step of 51, so cell 1 is (0,204,68) and
				// cell 4 is (0,51,17).
				for (iTrail = 1; iTrail <= sSymbols[iCount, 0].m_Trail - 1; iTrail++)
				{
					increment = (float)(255.0 / sSymbols[iCount, 0].m_Trail);
					intensity -= increment;
					sSymbols[iCount, iTrail].m_Y = sSymbols[iCount, iTrail - 1].m_Y - FONT_SIZE;
					Color drawColor = Color.FromArgb(0, (int)Math.Round(intensity), (int)Math.Round(intensity / 3f));
					sSymbols[iCount, iTrail].m_Trail = drawColor.ToArgb();
				}

				// intensity was decremented along the trail, so it must be reset here or the next
				// column would start dimmer.
				intensity = 255;
				iCount++;
			} while ((iCount <= MAX_SYMBOLS));
		}

		private void tmrMain_Tick(object sender, System.EventArgs e)
		{
			SolidBrush sBrush = null;

			float intensity;
			float increment;

			intensity = 255;
			increment = 255f / MAX_TRAIL;

			gBuffer.Clear(Color.Black);	// Clear every frame
			iCount = 0;

			do
			{
				// m_Current grows by 10 per tick, and the column moves once that reaches m_Delay.
				// A delay of 10 or less moves every tick, 11 to 20 every second tick, and 21 every
				// third tick.
				sSymbols[iCount, 0].m_Current += FONT_SIZE;	// Increment time
				iTrail = checked(sSymbols[iCount, 0].m_Trail - 1);
				
				// Walking from the tail toward the head lets each cell copy the character of the
				// cell ahead before that cell is overwritten, so characters slide down the trail.
				while (iTrail >= 1) // Process trail
				{
					// Draw trail
					sBrush = new SolidBrush(Color.FromArgb(sSymbols[iCount, iTrail].m_Trail));
					
					// Cells outside the window are not drawn but still advance.
					if (sSymbols[iCount, iTrail].m_Y > -10 & sSymbols[iCount, iTrail].m_Y < this.Height)
						gBuffer.DrawString(Microsoft.VisualBasic.Strings.Chr(sSymbols[iCount, iTrail].m_Char).ToString(), fFont, sBrush,
							(float)sSymbols[iCount, 0].m_X, (float) sSymbols[iCount, iTrail].m_Y);
					sBrush.Dispose();

					if (sSymbols[iCount, 0].m_Delay <= sSymbols[iCount, 0].m_Current)
					{
						// Shift time down the line
						sSymbols[iCount, iTrail].m_Char = sSymbols[iCount, iTrail - 1].m_Char; 
						sSymbols[iCount, iTrail].m_Y = sSymbols[iCount, iTrail].m_Y + FONT_SIZE;
					}

					iTrail += -1;
				}

				sBrush = new SolidBrush(this.ForeColor); // Draw head

				if (sSymbols[iCount, 0].m_Y > -10 & sSymbols[iCount, 0].m_Y < this.Height)
					gBuffer.DrawString(Microsoft.VisualBasic.Strings.Chr(sSymbols[iCount, 0].m_Char).ToString(), fFont, sBrush,
						sSymbols[iCount, 0].m_X, (float) sSymbols[iCount, 0].m_Y);
				sBrush.Dispose();

				// The head drops one character height and gets a new random character, and
				// m_Current restarts so the delay is counted again.
				if (sSymbols[iCount, 0].m_Delay <= sSymbols[iCount, 0].m_Current) // Examine timing for head
				{
					sSymbols[iCount, 0].m_Y += FONT_SIZE;
					sSymbols[iCount, 0].m_Char = (int)Math.Round(Microsoft.VisualBasic.VBMath.Rnd() * 255);
					sSymbols[iCount, 0].m_Current = 0;
				}

				// The last trail cell is (m_Trail-1)*FONT_SIZE above the head, so this fires only
				// when the whole column is below the window. Example: with Height 476 and a trail
				// of 5, it fires once head Y exceeds 526, and the column is then reseeded exactly
				// as in Form1_Load.
				if ((sSymbols[iCount, 0].m_Y - sSymbols[iCount, 0].m_Trail * FONT_SIZE) > this.Height)
				{
					// Reset to random positions and resize trail
					sSymbols[iCount, 0].m_X = (int)Math.Round(Microsoft.VisualBasic.VBMath.Rnd() * (this.Width / 10.0)) * FONT_SIZE;
					sSymbols[iCount, 0].m_Y = (int)Math.Round(Microsoft.VisualBasic.VBMath.Rnd() * -this.Height);
					sSymbols[iCount, 0].m_Char = (int)Math.Round(Microsoft.VisualBasic.VBMath.Rnd() * 255);
					sSymbols[iCount, 0].m_Delay = (int)Math.Round(Microsoft.VisualBasic.VBMath.Rnd() * (MAX_DELAY + 1) + MIN_DELAY);
					sSymbols[iCount, 0].m_Trail = (int)Math.Round(Microsoft.VisualBasic.VBMath.Rnd() * (MAX_TRAIL - MIN_TRAIL + 1) + MIN_TRAIL);

					for (iTrail = 0; iTrail <= sSymbols[iCount, 0].m_Trail - 1; iTrail++)
						sSymbols[iCount, iTrail].m_Char = (int)Math.Round(Microsoft.VisualBasic.VBMath.Rnd() * 255);

					for (iTrail = 1; iTrail <= sSymbols[iCount, 0].m_Trail - 1; iTrail++)
					{
						increment = (float)(255.0 / sSymbols[iCount, 0].m_Trail);
						intensity -= increment;
						sSymbols[iCount, iTrail].m_Y = sSymbols[iCount, iTrail - 1].m_Y - FONT_SIZE;
						Color drawColor = Color.FromArgb(0, (int)Math.Round(intensity), (int)Math.Round(intensity / 3f));
						sSymbols[iCount, iTrail].m_Trail = drawColor.ToArgb();
					}
				}

				intensity = 255;

				iCount++;
			} while ((iCount <= MAX_SYMBOLS));

			gGraphics.DrawImage(bBuffer, 0, 0);
			sBrush.Dispose();
		}

		/// <summary>
		/// Releases the font, both Graphics objects and the bitmap created in the constructor and
		/// Form1_Load.
		/// </summary>
		private void frmMain_Closed(object sender, System.EventArgs e)
		{
			Array.Clear(sSymbols, 0, MAX_SYMBOLS);

			// Reset resources
			fFont.Dispose();
			gGraphics.Dispose();
			gBuffer.Dispose();
			bBuffer.Dispose();
		}

		/// <summary>
		/// Heads and trail cells share this struct with different meanings: m_X, m_Delay and
		/// m_Current are used only on the head, and m_Trail is a length on the head but an ARGB
		/// color on trail cells.
		/// </summary>
		struct SYMBOL {
			public int m_X;
			public int m_Y;
			public int m_Char;
			public int m_Delay;
			public int m_Current;
			public int m_Trail;
		}
	}
}
