/*
 * A flat button control that paints itself onto its own window each time a property, the mouse
 * state or a paint request changes. DrawAll is the one painting routine: on its first call it
 * builds the brushes and pens, then draws a 3-pixel bevel whose light and dark sides swap while
 * pressed, the face (lighter while hovered), an optional image and centred text, either horizontal
 * or rotated. The mouse handlers set the pressed and hover flags and then repaint. With DownStand
 * on, the button latches: one click leaves it pressed, and the next click releases it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
namespace SelsaLin
{
	[ToolboxBitmap(typeof(EButton), "Button.bmp")]
	public class EButton:System.Windows.Forms.Control
	{
		/// <summary>
		/// Pressed state at the end of the last mouse-up or Down set. In latching mode a true value
		/// makes the next release pop the button up.
		/// </summary>
		bool LastDownStatus = false;
		Brush brFace;
		Brush brFaceAct;
		Brush brFaceOff;
		Pen pnShadow1;
		Pen pnShadow2;
		Brush brLight1;
		Brush brLight2;
		Pen pnBorderAct;
		Brush brText;
		private bool bFirst = true;
		
		/// <summary>
		/// Hover flag. Mouse move sets it and mouse leave clears it.
		/// </summary>
		private bool bAct;
		private bool pDown;
		private bool pVertText;
		private bool pDownStand;
		private Image pImg;
		
		[DefaultValue(null)]
		public Image Img
		{
			get
			{
				return pImg;
			}
			set
			{
				pImg = value;
				DrawAll();
			}
		}
		[DefaultValue(false)]
		public bool Down
		{
			get
			{
				return pDown;
			}
			set
			{
				// True is accepted only when DownStand is on, so a non-latching button cannot be
				// left pressed from code; false is always accepted.
				if ((!value || (value && pDownStand)))
				{
					pDown=value;
					// The next click then releases a button pressed from code.
					LastDownStatus=value;
					DrawAll();
				}
			}
		}
		[DefaultValue(false)]
		public bool DownStand
		{
			get
			{
				return pDownStand;
			}
			set
			{
				pDownStand = value;
				// Turning latching off releases a button that is latched down.
				if (pDown && !pDownStand)
				{
					pDown = false;
					DrawAll();
				}
			}
		}
		[DefaultValue(false)]
		public bool VertText
		{
			get
			{
				return pVertText;
			}
			set
			{
				pVertText = value;
				DrawAll();
			}			
		}
		public override string Text
		{
			get
			{
				return base.Text;
			}
			set
			{
				base.Text = value;
				DrawAll();
			}
		}
		public EButton()
		{
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			DrawAll();
			base.OnPaint (e);
		}
		private void DrawAll()
		{
			if (bFirst)
			{
				bFirst = false;
				brFace = Brushes.Lavender;
				pnShadow1 = new Pen(Color.FromArgb(171,172,214));
				brLight1 = Brushes.White;
				pnShadow2 = Pens.White;
				brLight2 = new SolidBrush(Color.FromArgb(171,172,214));
				brText = Brushes.Navy;
				pnBorderAct = new Pen(Color.FromArgb(235,207,245));
				brFaceAct = new SolidBrush(Color.FromArgb(239,239,252));
				brFaceOff = new SolidBrush(Color.FromArgb(230,230,230));
			}
			// Face and text colours are chosen again on every draw, so a change to Enabled shows
			// on the next repaint.
			if (base.Enabled)
			{
				brFace = Brushes.Lavender;
				brText = Brushes.Navy;
			}
			else
			{
				brFace = brFaceOff;
				brText = Brushes.Silver;
			}
			Graphics gr = Graphics.FromHwnd(Handle);
			gr.Clear(SystemColors.Control);
			Pen dark;
			Brush light;
			// Pressed swaps the colours: the fill uses the darker colour and the bevel lines are
			// white, which gives a sunken look.
			if (pDown)
			{
				light = brLight2;
				dark = pnShadow2;
			}
			else
			{
				light = brLight1;
				dark = pnShadow1;
			}
			// The whole area is filled with the light colour. Three dark lines along the bottom
			// and right edges then form the bevel, and the face covers the inset, leaving a
			// 2-pixel rim. For example, at 75×23 the face spans x 2..72 and y 2..20.
			gr.FillRectangle(light,0,0,Width,Height);
			gr.DrawLine(dark,1,Height-1,Width-1,Height-1);
			gr.DrawLine(dark,2,Height-2,Width-1,Height-2);
			gr.DrawLine(dark,3,Height-3,Width-1,Height-3);
			gr.DrawLine(dark,Width-1,1,Width-1,Height-1);
			gr.DrawLine(dark,Width-2,2,Width-2,Height-1);
			gr.DrawLine(dark,Width-3,3,Width-3,Height-1);
			gr.FillRectangle(brFace,2,2,Width-4,Height-4);
			if (bAct && !pDown && base.Enabled)
			{
				gr.FillRectangle(brFaceAct,2,2,Width-4,Height-4);
			}
			SizeF sz = gr.MeasureString(Text,Font);
			// Centres the text horizontally, but clamps the start to 4 pixels. For example, text
			// 100 wide on a 75-wide button gives 37-50=-13, which becomes 4; the vertical position
			// is not clamped.
			int x = (int)(Width/2-sz.Width/2);
			if (x<4)
			{
				x=4;
			}
			int y = (int)(Height/2-sz.Height/2);
			if (pDown)
			{
				if (pImg!=null)
				{
					// A pressed button with an image gets a dark top-left inner edge, and the
					// image is shifted one pixel right and down.
					gr.DrawLine(pnShadow1,0,2,Width-3,2);
					gr.DrawLine(pnShadow1,2,0,2,Height-3);
					gr.DrawImage(pImg,3,3,Width-4,Height-4);
				}
				
				if (pVertText)
				{
					// After a -90 degree rotation the text runs bottom to top, and a drawn point
					// (u,v) lands at device (v,-u). A negative yy therefore places the text's
					// start Height/2+width/2 pixels down, and the clamp keeps that start at least
					// 4 pixels above the bottom.
					gr.RotateTransform(-90);
					float yy = (Height/2+sz.Width/2)*-1;
					if (yy < (4-Height))
					{
						yy = 4-Height;
					}
					float xx = Width/2-sz.Height/2;
					if (xx<3)
					{
						xx=3;
					}
					// The -1 and +1 move the rotated text one pixel down and right, which matches
					// the pressed offset of horizontal text.
					gr.DrawString(Text,Font,brText,new RectangleF(yy-1,xx+1,Height-7,sz.Height));
					// Undoes the rotation so the hover border drawn later is not rotated.
					gr.RotateTransform(90);
				}
				else
				{
					gr.DrawString(Text,Font,brText,new RectangleF(x+1,y+1,Width-7,sz.Height));
				}
			}
			else
			{
				if (pImg != null)
				{
					gr.DrawImage(pImg,2,2,Width-4,Height-4);
				}
				if (pVertText)
				{
					gr.RotateTransform(-90);
					float yy = (Height/2+sz.Width/2)*-1;
					if (yy < (4-Height))
					{
						yy = 4-Height;
					}
					float xx = Width/2-sz.Height/2;
					if (xx<3)
					{
						xx=3;
					}
					gr.DrawString(Text,Font,brText,new RectangleF(yy,xx,Height-7,sz.Height));
					gr.RotateTransform(90);
				}
				else
				{
					gr.DrawString(Text,Font,brText,new RectangleF(x,y,Width-7,sz.Height));
				}
			}
			// The hover border is drawn last, so it sits over the image and the text.
			if (bAct && !pDown && base.Enabled)
			{
				gr.DrawRectangle(pnBorderAct,2,2,Width-5,Height-5);
			}
			gr.Dispose();
		}
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Pressing a disabled button changes no state, but the button is still repainted.
			if (base.Enabled)
			{
				pDown = true;
			}
			DrawAll();
			base.OnMouseDown (e);
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (base.Enabled)
			{
				if (pDownStand)
				{
					// In latching mode the first click leaves the button down, because
					// LastDownStatus was false. LastDownStatus then becomes true, so the second
					// click releases the button.
					if (LastDownStatus)
					{
						pDown = false;
					}
				}
				else
				{
					pDown = false;
				}
			}
			LastDownStatus = pDown;
			DrawAll();
			base.OnMouseUp (e);
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			// Repaints only on the first move after entering, not on every move.
			if (!bAct)
			{
				bAct = true;
				DrawAll();
			}
			base.OnMouseMove (e);
		}
		protected override void OnMouseLeave(System.EventArgs e)
		{
			bAct = false;
			DrawAll();
			base.OnMouseLeave (e);
		}
	}
}
