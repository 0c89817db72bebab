/*
 * Gives cached models a string Hash filled by CalculateHash.
 */
namespace Hub.Core.Models
{
    public class Profile
    {
    }

    public abstract class CacheModel
    {
        public string Hash { get; set; }

        public abstract void CalculateHash();
    }

    public abstract class CacheModel<T> : CacheModel where T : class
    {
        public T Item { get; set; }

        public override void CalculateHash()
        {
            // A null Item throws here; for a Profile without its own GetHashCode, the hash
            // reflects the instance.
            Hash = Item.GetHashCode().ToString();
        }
    }
}
