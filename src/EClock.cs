/*
 * An analogue clock with a fixed 100×100 size. It follows the system time while Tick is on, or its
 * hands can be dragged with the mouse to set the time. DrawDial draws the dial and tick marks into
 * BackgroundImage. DrawAll redraws the hands, date, time and am/pm box into Image, over a
 * transparent clear. dt holds the shown time. CalcGrad turns dt into the hand angles that both
 * drawing and hit-testing read, so it must run after each change to dt. On mouse down a hand is
 * selected; each move turns the pointer angle into a time shift, and mouse up or leave releases
 * the hand.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
namespace SelsaLin
{
	public class EClock:PictureBox
	{
		Timer tmr;
		DateTime dt;
		int cX;	
		int cY;
		Point[] pH;
		Point[] pM;
		Point[] pS;
		float aH;
		float aM;
		float aS;
		Point downP;
		/// <summary>
		/// Selected hand: 0 second, 1 minute, 2 hour, -1 none.
		/// </summary>
		int hand;
		bool pShowAmPm;
		bool pShowTime;
		bool pShowDate;
		bool pShowSecond;
		bool pEnabled;
		public DateTime Now
		{
			get
			{
				if (pShowSecond)
				{
					return dt;
				}
				else
				{
					// Only the seconds field is taken off; milliseconds stay.
					return dt.AddSeconds(-dt.Second);
				}
			}
			set
			{
				// Ignored while a hand is being dragged or the timer is running.
				if (hand==-1 && !Tick)
				{
					dt = value;
					CalcGrad();
					DrawAll();
				}
			}
		}
		public DateTime Today
		{
			get
			{
				return dt.Date;
			}
		}
		public bool ShowAmPm
		{
			get
			{
				return pShowAmPm;
			}
			set
			{
				pShowAmPm = value;			
				DrawAll();
			}
		}
		public bool ShowTime
		{
			get
			{
				return pShowTime;
			}
			set
			{
				pShowTime = value;
				DrawAll();
			}
		}
		public bool ShowDate
		{
			get
			{
				return pShowDate;
			}
			set
			{
				pShowDate = value;		
				DrawAll();
			}
		}
		public bool ShowSecond
		{
			get
			{
				return pShowSecond;
			}
			set
			{
				pShowSecond = value;		
				DrawAll();
			}
		}
		public bool Tick
		{
			get
			{
				return tmr.Enabled;
			}
			set
			{
				tmr.Enabled = value;
			}
		}
		/// <summary>
		/// This only greys the dial and blocks dragging. It redraws just the dial, because that is
		/// the only layer it changes.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return pEnabled;
			}
			set
			{
				pEnabled = value;
				DrawDial();
				Refresh();
			}
		}
		public EClock()
		{
			Width=100;
			Height=100;
			MinimumSize=new Size(100,100);
			MaximumSize=new Size(100,100);
			tmr = new Timer();
			dt = System.DateTime.Now;
			CalcGrad();
			cX=50;
			cY=50;
			// Hand shapes are relative to the centre, with negative y pointing at 12. The hour
			// hand is a diamond 35 long, the minute hand 45, and the second hand a line of 50.
			pH=new Point[] {new Point(0,-35),new Point(8,0),new Point(0,8),new Point(-8,0)};
			pM=new Point[] {new Point(0,-45),new Point(5,0),new Point(0,7),new Point(-5,0)};
			pS=new Point[] {new Point(0,0),new Point(0,-50)};
			downP = new Point(-1,-1);
			hand = -1;
			pShowAmPm = true;
			pShowTime = true;
			pShowDate = true;
			pShowSecond = true;
			pEnabled = true;
			// DrawDial draws into this bitmap, so the bitmap must exist first.
			this.BackgroundImage = new Bitmap(Width,Height);
			DrawDial();
			DrawAll();
			tmr.Enabled = false;
			tmr.Interval = 200;
			tmr.Tick+=new EventHandler(tmr_Tick);			
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				tmr.Dispose();
			}
			base.Dispose(disposing);
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
		}
		private void tmr_Tick(object sender, EventArgs e)
		{
			dt = System.DateTime.Now;
			CalcGrad();
			DrawAll();
		}
		private void CalcGrad()
		{
			double xMs = dt.TimeOfDay.TotalMilliseconds;
			double xHours = xMs/1000/3600;
			if (xHours >= 12)
			{
				xHours -= 12;
			}
			double xMins = (xMs-dt.Hour*1000*3600)/1000/60;
			double xSecs = (xMs-dt.Hour*1000*3600-dt.Minute*1000*60)/1000;
			// Angles are clockwise from 12, at 30 degrees per hour and 6 per minute or second. For
			// example, 15:30:45 gives hours 3.5125, so aH=105.375, aM=6×30.75=184.5 and aS=270.
			aH = (float)(30*xHours);
			aM = (float)(6*xMins);
			aS = (float)(6*xSecs);
		}
		private int GetSelect(Point DownPoint)
		{
			// While ticking no hand can be grabbed. Otherwise the second hand (within 1 pixel) is
			// tested first, then the minute hand, then the hour hand.
			if (Tick)
			{
				return -1;
			}
			Point[] p = TransformPoints(aS,pS);
			if (pShowSecond && PointInLine(DownPoint,p[0].X,p[0].Y,p[1].X,p[1].Y,1))
			{
				return 0;
			}
			p = TransformPoints(aM,pM);
			if (PointInPoly(p,DownPoint))
			{
				return 1;
			}
			p = TransformPoints(aH,pH);
			if (PointInPoly(p,DownPoint))
			{
				return 2;
			}
			return -1;
		}
		private Point[] TransformPoints(float ang,Point[] p)
		{
			// Translate is prepended, so points are first moved by the centre and then turned
			// about it. For example, the tip (0,-50) at 90 degrees ends at (100,50), the 3 o'clock
			// position. Clone leaves the stored shapes unchanged.
			Matrix matrix = new Matrix(1,0,0,1,0,0);
			matrix.RotateAt(ang,new Point(cX,cY));
			matrix.Translate(cX,cY);
			Point[] p2 = (Point[])p.Clone();
			matrix.TransformPoints(p2);
			matrix.Dispose();
			return p2;
		}
		private void DrawAll()
		{
			if (Image == null)
			{
				Image = new Bitmap(Width,Height);
			}
			Graphics gr = Graphics.FromImage(Image);
			gr.Clear(Color.Transparent);
			if (pShowDate)
			{
				gr.DrawString(dt.ToString("dd.MM.yy"),Font,Brushes.Black,28,60);
			}
			if (pShowTime)
			{
				if (pShowSecond)
				{
					gr.DrawString(dt.ToString("HH:mm:ss"),Font,Brushes.Black,28,75);
				}
				else
				{
					gr.DrawString(dt.ToString("HH:mm"),Font,Brushes.Black,35,75);
				}
			}
			if (pShowAmPm)
			{
				gr.DrawRectangle(Pens.Black,75,46,17,13);
				if (dt.Hour < 12)
				{
					gr.DrawString("am",Font,Brushes.Black,75,45);
				}
				else
				{
					gr.DrawString("pm",Font,Brushes.Black,75,45);
				}
			}
			Point[] pts = TransformPoints(aH,pH);
			// The selected hand is filled in wheat. Hands are drawn hour first, so the minute and
			// second hands lie on top.
			if (hand == 2)
			{
				gr.FillPolygon(Brushes.Wheat, pts);
			}
			else
			{
				gr.FillPolygon(Brushes.Thistle, pts);
			}
			gr.DrawPolygon(Pens.Navy, pts);
			pts = TransformPoints(aM,pM);
			if (hand == 1)
			{
				gr.FillPolygon(Brushes.Wheat, pts);
			}
			else
			{
				gr.FillPolygon(Brushes.Thistle, pts);
			}
			gr.DrawPolygon(Pens.Navy, pts);
			if (pShowSecond)
			{
				pts = TransformPoints(aS,pS);
				if (hand == 0)
				{
					gr.DrawLine(Pens.SlateBlue,pts[0].X,pts[0].Y,pts[1].X,pts[1].Y);
				}
				else
				{
					gr.DrawLine(Pens.Navy,pts[0].X,pts[0].Y,pts[1].X,pts[1].Y);
				}
			}
			gr.FillRectangle(Brushes.Navy,cX-3,cY-3,6,6);
			gr.Dispose();
			Refresh();
		}
		private void DrawDial()
		{
			Graphics gr = Graphics.FromImage(BackgroundImage);
			gr.Clear(Color.Transparent);
			if (pEnabled)
			{
				gr.FillEllipse(SystemBrushes.Window,0,0,Width,Height);
			}
			else
			{
				gr.FillEllipse(SystemBrushes.Control,0,0,Width,Height);
			}
			for (int i = 0 ; i < 60 ; i++) 
			{
				// Each of the 60 steps turns 6 degrees about the centre. Marks sit at x 47..49 on
				// the turned axis, near the rim, and every fifth mark is larger.
				SetMatr(gr,i*6);
				if (i%5==0) 
				{
					gr.FillRectangle(Brushes.Blue,47,-1,3,3);
				}
				else
				{
					gr.FillRectangle(Brushes.Blue,48,0,1,1);
				}
			}
			gr.ResetTransform();
			gr.Dispose();
		}
		private void SetMatr(Graphics gr, float ang)
		{
			Matrix matrix = new Matrix(1,0,0,1,0,0);
			matrix.RotateAt(ang,new Point(cX,cY));
			matrix.Translate(cX,cY);
			gr.Transform = matrix;			
			matrix.Dispose();
		}
		/// <summary>
		/// Checks the point against the line's x at its y, or its y at its x, within diff pixels,
		/// on each axis where it lies inside the segment's span.
		/// </summary>
		private bool PointInLine(Point p, int x1,int y1,int x2,int y2,int diff)
		{
			bool rY   = (y1<=p.Y && y2>p.Y) || (y2<=p.Y && y1>p.Y);
			int dX = y2-y1;
			int iX = x1;
			if(dX!=0) iX = (x2-x1) * (p.Y-y1) / dX + x1;
			
			bool rX   = (x1<=p.X && x2>p.X) || (x2<=p.X && x1>p.X);
			if(!rX && !rY) return false;
			
			int dY = x2-x1;
			int iY = y1;
			if(dY!=0) iY = (y2-y1) * (p.X- x1) / dY + y1;

			// Integer division truncates the line's crossing coordinates.
			return (rY && Math.Abs(p.X-iX)<=diff) || (rX && Math.Abs(p.Y-iY)<=diff);
		}
		public static bool PointInPoly( Point[] pts, Point p ) 
		{
         int i;
         int j;

         bool result = false;
         j = pts.Length - 1;
         for( i = 0; i < pts.Length; i++ ) 
         {
            // Even-odd ray casting. An edge counts if it straddles p.Y (half-open, so a shared
            // vertex counts once) and the point lies left of its crossing. An odd count means
            // inside, and a straddling edge never has equal Y values.
            if( ( ( pts[i].Y <= p.Y && p.Y < pts[j].Y ) || ( pts[j].Y <= p.Y && p.Y < pts[i].Y ) ) &&
               ( p.X < ( pts[j].X - pts[i].X ) * ( p.Y - pts[i].Y ) / ( pts[j].Y - pts[i].Y ) + pts[i].X ) ) {
            	result = !result;
            }
            j = i;
         }
         return result;
      }
		private void ReSetTime(Point actP)
		{
			float ang;
			double y = Math.Abs(actP.Y-cY);
			double x = Math.Abs(actP.X-cX);
			double d = Math.Sqrt(y*y+x*x);
			if (d==0)
			{
				ang = 0;
			}
			else
			{
				// acos gives the angle to the vertical from 0 to 90. The quadrant tests below map
				// it to 0..360 clockwise from 12. For example, (80,50) gives 90 and then
				// 180-90=90; (20,50) gives 180+90=270.
				ang = (float)((Math.Acos(y/d))*180/Math.PI);
			}
			if (actP.X-cX>=0 && actP.Y-cY>=0)
			{
				ang = 180-ang;
			}
			if (actP.X-cX<0 && actP.Y-cY>=0)
			{
				ang = 180+ang;
			}
			if (actP.X-cX<0 && actP.Y-cY<0)
			{
				ang = 360-ang;
			}
			float s = ang-aS;
			if (hand == 1)
			{
				s = ang-aM;
			}
			if (hand == 2)
			{
				s = ang-aH;
			}
			// Wraps the difference into -180..180, so dragging across 12 takes the short way.
			if (s<-180)
			{
				s+=360;
			}
			if (s>180)
			{
				s-=360;
			}
			// Per degree: second hand 1/6 s, minute hand 10 s, hour hand 120 s (3600 s per 30
			// degrees).
			if (hand == 0)
			{
				double mc = s/6*1000;
				dt = dt.AddMilliseconds(mc);
			}
			if (hand == 1)
			{
				double mc = s*10*1000;
				dt = dt.AddMilliseconds(mc);
			}
			if (hand == 2)
			{
				double mc = s*120*1000;
				dt = dt.AddMilliseconds(mc);
			}
		}
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (!pEnabled)
			{
				return;
			}
			hand = GetSelect(e.Location);
			if (hand != -1)
			{
				downP = e.Location;
				DrawAll();
			}
			base.OnMouseDown(e);
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			hand = -1;
			DrawAll();
			base.OnMouseUp(e);
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (!pEnabled)
			{
				return;
			}
			if (hand != -1)
			{
				ReSetTime(e.Location);				
				CalcGrad();
				DrawAll();
			}
			base.OnMouseMove(e);
		}
		/// <summary>
		/// Releasing the hand on leave stops moves outside the control from dragging it.
		/// </summary>
		protected override void OnMouseLeave(System.EventArgs e)
		{
			hand = -1;
			DrawAll();
			base.OnMouseLeave(e);
		}
	}
}
