/*
 * The user's gender for ad requests; Unknown leaves the gender parameter out.
 */
namespace Syvotor
{
	public enum Gender {
		Male,
		Female,
		Unknown
	};
}
