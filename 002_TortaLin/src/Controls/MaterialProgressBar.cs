#region Namespaces
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
#endregion

namespace TortaLin.Controls
{
	#region Classes
	/// <summary>
	/// Flat progress bar that draws itself from two cached bitmaps instead of the system theme.
	/// Both Continuous and Marquee styles are handled, and any other style paints like Continuous.
	/// </summary>
	public class MaterialProgressBar : ProgressBar
	{
		#region Private Fields

		/// <summary>
		/// Stays false until the handle is created and again after it is destroyed, so the many
		/// change overrides cannot build bitmaps for a control that is not live.
		/// </summary>
		private bool initialized;

		// All these will need to be Disposed:
		private Image backgroundImage;
		private Image foregroundImage;
		private Graphics graphics;
		private SolidBrush brush;
		private SolidBrush parentBrush;
		#endregion

		#region Constructor

		/// <summary>
		/// Call CreateResources only after OnCreateControl; before that every rebuild request is
		/// ignored.
		/// </summary>
		public MaterialProgressBar() : base()
		{
			// Must set this style so OnPaintBackground is not invoked. Could
			// otherwise create event problem if progress bar is created before
			// its parent:
			SetStyle(ControlStyles.UserPaint, true);
		}

		#endregion

		#region Protected Methods

		protected override void OnCreateControl()
		{
			// Set the flag before CreateResources, or the rebuild returns early and paint finds
			// null bitmaps.
			initialized = true;
			CreateResources();

			base.OnCreateControl();
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			initialized = false;
			// The timer is disposed here too, so a destroyed marquee stops ticking and never calls
			// CreateGraphics on a dead handle.
			DisposeResources();

			base.OnHandleDestroyed(e);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			CreateResources();

			base.OnSizeChanged(e);
		}

		protected override void OnStyleChanged(EventArgs e)
		{
			CreateResources();

			base.OnStyleChanged(e);
		}

		protected override void OnParentChanged(EventArgs e)
		{
			CreateResources();

			base.OnParentChanged(e);
		}

		protected override void OnParentBackColorChanged(EventArgs e)
		{
			CreateResources();

			base.OnParentBackColorChanged(e);
		}

		protected override void OnForeColorChanged(EventArgs e)
		{
			CreateResources();

			base.OnForeColorChanged(e);
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			CreateResources();

			base.OnBackColorChanged(e);
		}

		#endregion


		#region Private Methods

		/// <summary>
		/// Safe to call repeatedly, because each field is nulled after disposal. Graphics is
		/// disposed before the bitmap it draws into.
		/// </summary>
		private void DisposeResources()
		{
			// Marquee resources:
			if (marqueeTimer != null)
			{
				marqueeTimer.Dispose();
				marqueeTimer = null;
			}

			// Resources shared by marquee and standard:
			if (parentBrush != null)
			{
				parentBrush.Dispose();
				parentBrush = null;
			}

			if (brush != null)
			{
				brush.Dispose();
				brush = null;
			}

			if (graphics != null)
			{
				graphics.Dispose();
				graphics = null;
			}

			if (foregroundImage != null)
			{
				foregroundImage.Dispose();
				foregroundImage = null;
			}

			if (backgroundImage != null)
			{
				backgroundImage.Dispose();
				backgroundImage = null;
			}
		}

		/// <summary>
		/// Create the resources shared by both the marquee and standard
		/// progress bar. We will use three images: a background image in which
		/// the entire "inactive" colors of the progress bar are painted. Only
		/// once; a foreground image in which the "active" portion of the
		/// progress bar are drawn as is updated; finally, the graphics of that
		/// foreground image which allow us to modify it. (Usually one achieves
		/// this with the OnPaint/e.Graphics object.)
		/// </summary>
		private void CreateResources()
		{
			if (!initialized)
			{
				return;
			}

			// Every rebuild starts from scratch, so a style, colour or size change never leaves a
			// stale bitmap or a second marquee timer running.
			DisposeResources();

			// The width or height of the control may be zero, in which case
			// none of the resources will need to be created. (Seen under
			// Vista that a control can be out of view and still have a
			// zero-dimension.) If we allowed execution to continue with either
			// dimension equal to zero, errors will be thrown.
			if (Parent != null && Width > 0 && Height > 0)
			{
				// Resources shared by marquee and standard:
				controlRect = new Rectangle(0, 0, Width, Height);
				// The parent colour is copied into the brush at this point, which is why
				// OnParentBackColorChanged must rebuild.
				parentBrush = new SolidBrush(Parent.BackColor);
				backgroundImage = new Bitmap(Width, Height,
				   System.Drawing.Imaging.PixelFormat.Format24bppRgb);
				using (Graphics gr = Graphics.FromImage(backgroundImage))
				{
					gr.FillRectangle(parentBrush, controlRect); // never changes

					// Draw the inactive portion:
					RectangleF topRect = new RectangleF(0, -2.4f,
					   Width - 1, Height / 2 + 1);
					// The two halves overlap the control's top edge (Y = -2.4). For Height 10 the
					// top half spans -2.4 to 3.6 and the bottom half 3.6 to 10.6, so the gradient
					// fades from the parent colour into BackColor and back out.
					RectangleF bottomRect = new RectangleF(0, topRect.Bottom,
					   Width - 1, (Height / 2) + 2);
					LinearGradientBrush topBrush = new LinearGradientBrush(
					   topRect, Parent.BackColor, BackColor,
					   LinearGradientMode.Vertical);
					LinearGradientBrush bottomBrush = new LinearGradientBrush(
					   bottomRect, BackColor, Parent.BackColor,
					   LinearGradientMode.Vertical);

					gr.SmoothingMode = SmoothingMode.AntiAlias;
					gr.FillRectangle(topBrush, topRect);
					gr.FillRectangle(bottomBrush, bottomRect);
					topBrush.Dispose();
					bottomBrush.Dispose();
				}

				// Create the resources to "animate" the active portion:
				foregroundImage = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
				graphics = Graphics.FromImage(foregroundImage);
				graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				brush = new SolidBrush(ForeColor);

				// Marquee geometry is computed only for the Marquee style; the standard bar
				// computes its width on every paint.
				if (Style == ProgressBarStyle.Marquee)
				{
					// The moving block is a quarter of the control wide. With Width 200 it is 50
					// px and starts at X = -49.9, fully off the left edge.
					float width = Width / 4F;

					// Will have to exceed the boundaries of the control in
					// order to accomplish the rotating effect at the end of
					// the rectangle:
					marqueeRect = new RectangleF(.1F - width, -.4F, width,
					   Height - 1);

					// Calculate the incremental step by which the during which
					// the rectangular, active bar will track across, up to and
					// beyond the control's limits:
					marqueeMin = marqueeRect.Left;
					marqueeMax = Width + width;
					// A full sweep takes 66 ticks. For Width 200 it travels from -49.9 to 250,
					// about 4.54 px per tick, so sweep time is 66 x MarqueeAnimationSpeed
					// milliseconds.
					marqueeStep = (marqueeMax - marqueeMin) / 66F;

					// Start the timer:
					marqueeTimer = new Timer
					{
						Interval = MarqueeAnimationSpeed,
						Enabled = true
					};
					// A WinForms Timer ticks on the UI thread, so the tick handler may paint
					// directly.
					marqueeTimer.Tick += MarqueeTimer_Tick;
				}
			}
		}


		/// <summary>
		/// If this progress bar is marquee, the only work required to maintain
		/// animation of this effect is to invalidate the control.
		/// </summary>
		private void MarqueeTimer_Tick(object sender, EventArgs e)
		{
			// Move the rectangular area over a fixed amount:
			marqueeRect.Offset(marqueeStep, 0);
			// Once the block has passed the right edge it jumps back to its off-screen start,
			// which makes the loop seamless.
			if (marqueeRect.X > marqueeMax)
			{
				marqueeRect.X = marqueeMin;
			}

			// We can minimize flicker by updating only the pertinent region
			// as a result of the operation that just ended. This method is
			// only recommended for the marquee progress bar since, for the
			// standard one, we are inadvertently invalidating it every time
			// we adjust its width (very much unlike a standard progress bar).
			using (Graphics gr = CreateGraphics())
			{
				// This paints immediately, without Invalidate. It relies on the bitmaps existing,
				// and they do while the timer lives, because both are created and disposed
				// together.
				PaintProgressBar(gr);
			}
		}


		/// <summary>
		/// Neutralize this method to minimize flicker.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// OnPaintBackground is always invoked before an OnPaint so as to
			// facilitate the transparency effect. After we performing a series
			// of drawings, there is no need to waste CPU cycles (that cause
			// flicker) for painting the control with its parent's background.
		}


		/// <summary>
		/// Manage the OnPaint method in this class.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			// Assumes CreateResources has run with non-zero size and a parent. If it has not,
			// graphics is null and this call throws.
			PaintProgressBar(e.Graphics);
		}


		/// <summary>
		/// If the .Value of the standard progress bar did change, update both
		/// the width of the rectangle and, if invoked by the UI thread, paint
		/// the control.
		/// </summary>
		private void PaintProgressBar(Graphics controlGraphics)
		{
			// The background copy erases the previous frame, so the foreground can be redrawn
			// fully on every paint.
			graphics.DrawImage(backgroundImage, controlRect);

			if (Style == ProgressBarStyle.Marquee)
			{
				// Create the effect of marqueeing by tracking a rectangle
				// across the control. We will use another rectangle to
				// conceal part of the first one thereby "simulating"
				// movement:
				graphics.FillRectangle(brush, marqueeRect);
			}
			else
			{
				// Width proportional to Value/Maximum; Minimum is ignored. For example Width 201,
				// Value 25, Maximum 100 gives w = 50.
				int w = (int)((Width - 1) * ((double)Value / (double)Maximum));
				// At Value 0 only the background is shown.
				if (w > 0)
				{
					// Update the active progress bar's width:
					RectangleF topRect = new RectangleF(.1F, -.4F, w, Height - 1);
					graphics.FillRectangle(brush, topRect);
				}
			}

			// Copy the internally maintained graphics to the " user's" graphics:
			controlGraphics.DrawImage(foregroundImage, controlRect);
		}

		#endregion

		#region Private Fields

		// For the MARQUEE and the STANDARD progress bar:
		private Rectangle controlRect;
		private Timer marqueeTimer;

		// For the MARQUEE progress bar:
		private RectangleF marqueeRect;
		private float marqueeMin;
		private float marqueeStep;
		private float marqueeMax;
		#endregion
	}
	#endregion
}
