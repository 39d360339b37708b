/*
 * Declares an event handler signature that takes a sender object and DriveDetectorEventArgs.
 */
namespace Dolinay
{
	public delegate void DriveDetectorEventHandler( object sender, DriveDetectorEventArgs e );
}
