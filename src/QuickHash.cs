/// <summary>
/// A type or species name reduced to a 32-bit FNV-1a hash, so identity tests up a prototype chain
/// compare one int instead of a string. Two hashes made from the same name are equal; a null
/// reference stands for "no type".
/// </summary>
public class QuickHash
{
    private readonly int mHash;

    public QuickHash(string name)
    {
        uint hash = 2166136261;
        for (int i = 0; i < name.Length; i++)
        {
            hash = (hash ^ name[i]) * 16777619;
        }
        mHash = (int)hash;
    }

    public static bool operator ==(QuickHash a, QuickHash b)
    {
        if (ReferenceEquals(a, b))
        {
            return true;
        }
        return !ReferenceEquals(a, null) && !ReferenceEquals(b, null) && a.mHash == b.mHash;
    }

    public static bool operator !=(QuickHash a, QuickHash b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return this == (obj as QuickHash);
    }

    public override int GetHashCode()
    {
        return mHash;
    }
}
