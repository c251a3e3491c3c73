/*
 * Carries the header of one screen image frame: rectangle, data length, end flag, rotation,
 * screen-off flag, input-method flag and the image bytes. Convert parses a text header of
 * key=value pairs into an instance and reports success or failure through its return value instead
 * of throwing.
 */
using System;
using System.Drawing;
using Foundation;

namespace quameVik.Android
{
	public class VncScreenshot
	{
		private Rectangle mRectangle= Rectangle.Empty;
		private bool mIsEnd = false;
		private int mLen= 0;
		private string mRotateAngle = "0";
		private bool mLockScreen=false;
		private int mImeBoard=0;
		    
		public VncScreenshot ()
		{
		}
		
		public Rectangle Rectangle
		{
			get
			{
				return mRectangle;
			}
			set
			{
				mRectangle=value;
			}
		}
		
		public bool IsEnd
		{
			get
			{
				return mIsEnd;
			}
			set
			{
				mIsEnd=value;
			}
		}
		
		public int Len
		{
			get
			{
				return mLen;
			}
			set
			{
				mLen=value;
			}
		}
		
		public bool LockScreen
		{
			get
			{
				return mLockScreen;
			}
			set
			{
				mLockScreen=value;
			}
		}
		
		public string RotateAngle
		{
			get
			{
				return mRotateAngle;
			}
			set
			{
				mRotateAngle=value;
			}
		}

		public NSData ImageData
		{
			get;set;
		}
		
		public int ImeBoard
		{
			get
			{
				return mImeBoard;
			}
			set
			{
				mImeBoard=value;
			}
		}
		
		/// <summary>
		/// Leaves out ImeBoard and ImageData.
		/// </summary>
		public override string ToString()
		{
			return string.Format ("[rect={0},len={1},end={2},rotate={3},lockscreen={4}]", new object[]{
				Rectangle.ToString(),
				Len.ToString(),
				IsEnd.ToString(),
				RotateAngle,
				LockScreen.ToString()
			});
		}
		public static bool Convert(string strReceive, ref VncScreenshot vncScreenshot)
		{
			bool rs = false;
			try
			{
				// A null instance is replaced before parsing, so the caller gets a new object back
				// through ref even when parsing fails.
				if(vncScreenshot ==null )
				{
					vncScreenshot = new VncScreenshot();
				}				    
				//x=0,y=0,w=1080,h=614,len=3022608,end=1,rotate=1,screenoff=1]
                if (!strReceive.Contains("x=") || !strReceive.Contains("y=") || !strReceive.Contains("w=") || !strReceive.Contains("h=") || !strReceive.Contains("len="))
				{
				    rs = false;
					return rs;
                }
				 
					// Each value starts right after its key and ends at the next ',' or ']', so
					// for "x=0,y=0," the x value is "0". If no delimiter follows, IndexOfAny
					// returns -1, Substring throws, and the catch returns false.
					int index = strReceive.IndexOf("x=")+2;
					int pos = strReceive.IndexOfAny(new char[]{',',']'},index);
					string strtmp = strReceive.Substring(index,pos-index); 
					int x = int.Parse(strtmp);				    
					index = strReceive.IndexOf("y=")+2;
					pos = strReceive.IndexOfAny(new char[]{',',']'},index);
					strtmp =  strReceive.Substring(index,pos-index);
					int y = int.Parse(strtmp);			
					index = strReceive.IndexOf("w=")+2;
					pos = strReceive.IndexOfAny(new char[]{',',']'},index);
					strtmp =strReceive.Substring(index,pos-index); 
					int w = int.Parse(strtmp);
					index = strReceive.IndexOf("h=")+2;
					pos = strReceive.IndexOfAny(new char[]{',',']'},index);
					strtmp = strReceive.Substring(index,pos-index); 
					int h = int.Parse(strtmp);
					//length
					index = strReceive.IndexOf("len=")+4;
					pos = strReceive.IndexOfAny(new char[]{',',']'},index);
					strtmp = strReceive.Substring(index,pos-index); 
					int len		 = int.Parse(strtmp);
				
					index = strReceive.IndexOf("end=")+4;
					pos = strReceive.IndexOfAny(new char[]{',',']'},index);
					strtmp=strReceive.Substring(index,pos-index); 
					// Only the exact text "1" counts as the end of the frame; any other value
					// gives false.
					bool end = strtmp=="1"?true:false;
					
					index = strReceive.IndexOf("rotate=")+7;
					pos = strReceive.IndexOfAny(new char[]{',',']'},index);
					strtmp= strReceive.Substring(index,pos-index); 
					// Rotation is kept as raw text rather than parsed.
					string strRotate= strtmp;
					
					//flag=0为当前有软键盘显示
					index = strReceive.IndexOf("flag=")+5;
					pos = strReceive.IndexOfAny(new char[]{',',']'},index);
					strtmp= strReceive.Substring(index,pos-index); 
					int imeBoard = int.Parse(strtmp);
					
					bool lockscreen = false;
                    // Screen-off is detected anywhere in the string and is false when absent.
                    if (strReceive.Contains("screenoff=1"))
                    {
                        lockscreen = true;
                    }
					
					// Fields are assigned only after every value has parsed, so a failed parse
					// leaves an existing instance unchanged.
					vncScreenshot.Rectangle = new Rectangle(x,y,w,h);
					vncScreenshot.Len = len;
					vncScreenshot.IsEnd = end;
					vncScreenshot.LockScreen = lockscreen;
					vncScreenshot.RotateAngle = strRotate;
					vncScreenshot.ImeBoard = imeBoard;
					 
				
				rs = true;
			}
			catch(Exception ee)
			{
				// Logs only the exception message and reports failure through the return value.
				quameVik.CoreFoundation.Common.LogException(ee.Message, "VncScreenshot.Convert");
				rs = false;
			}
			return rs;
		}
	}
}
