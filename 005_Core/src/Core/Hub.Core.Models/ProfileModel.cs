/*
 * Binds CacheModel to Profile, either fixed or to a Profile-derived type.
 */
namespace Hub.Core.Models
{
    public class ProfileModel : CacheModel<Profile>
    {
    }

    public class ProfileModel<T> : CacheModel<T> where T : Profile
    {
    }
}
