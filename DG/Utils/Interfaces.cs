namespace DG.Utils {
    /// <summary>Marks a class whose objects are held in a CoCollection.</summary>
    public interface ICoCollectable { }

    /// <summary>A line that a CoCollectionTree holds: it names its parent and keeps its place among its siblings.</summary>
    public interface ICoTreeCollectable {
        int DetailID { get; }
        int ParentID { get; }
        int SortOrder { get; set; }
    }

    /// <summary>The members that every typed collection class of the business layer offers.</summary>
    public interface ICoCollection<T> {
        int Count { get; }
        T this[int i] { get; }
        int Add(T obj);
        int Add(T obj, string sKey);
        void ChangeKey(string sOldKey, string sNewKey);
        void Remove(int i);
        void Clear();
    }

    /// <summary>An object that makes a copy of itself (used for the by-value state of a CoCollection).</summary>
    public interface IClonableObject {
        object Clone();
    }

    /// <summary>A list whose items can be removed by position.</summary>
    public interface IListRemovableObject { }

    public interface IDeletableObject {
        bool Deleted { get; set; }
        void Delete();
    }

    public interface IEqualityObject {
        bool Equal(object oRVal);
    }
}
