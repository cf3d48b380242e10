namespace FenteVel
{
    /// <summary>
    /// An id with the name that the combo boxes show; equal when both id and name are equal.
    /// </summary>
    public class NameIdPair
    {
        public NameIdPair(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as NameIdPair;
            return other != null && other.Id == Id && other.Name == Name;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode() ^ (Name ?? string.Empty).GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
