/*
 * Screen scroll gestures valued 1 and 2; zero matches neither.
 */
namespace GarroVik
{
	public enum SwipeGesture
	{ 
		ScrollScreenDown = 1,
		ScrollScreenUp = 2
	}
}
