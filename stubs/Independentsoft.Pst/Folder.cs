// Stand-in for Independentsoft Pst (Folder): a folder of a personal-folders file, with its items
// and sub-folders.
using System.Collections.Generic;
using System.Linq;

namespace Independentsoft.Pst
{
    public class Folder
    {
        public long Id { get; set; }
        public string DisplayName { get; set; }
        /// <summary>The kind of items it holds, e.g. IPF.Note, IPF.Appointment.</summary>
        public string ContainerClass { get; set; }

        /// <summary>The sub-folders, as stored in the stand-in file (for writing one).</summary>
        public List<Folder> Folders { get; set; } = new List<Folder>();

        /// <summary>The items, as stored in the stand-in file (for writing one).</summary>
        public List<Item> Items { get; set; } = new List<Item>();

        public int ItemCount => Items.Count;

        /// <summary>The number of items, the children GetItems indexes.</summary>
        public int ChildrenCount => Items.Count;

        public bool HasSubFolders => Folders.Count > 0;

        /// <summary>The direct sub-folders.</summary>
        public IList<Folder> GetFolders() => GetFolders(false);

        /// <summary>The direct sub-folders, or all folders below this one when recursive.</summary>
        public IList<Folder> GetFolders(bool recursive)
        {
            if (!recursive) return Folders.ToList();
            var all = new List<Folder>();
            foreach (var f in Folders)
            {
                all.Add(f);
                all.AddRange(f.GetFolders(true));
            }
            return all;
        }

        /// <summary>The items from startIndex up to (not including) endIndex.</summary>
        public IList<Item> GetItems(int startIndex, int endIndex)
        {
            var start = System.Math.Max(0, startIndex);
            var end = System.Math.Min(Items.Count, endIndex);
            return end > start ? Items.GetRange(start, end - start) : new List<Item>();
        }

        /// <summary>As GetItems(startIndex, endIndex); the stand-in file holds whole items, so readAll changes nothing.</summary>
        public IList<Item> GetItems(int startIndex, int endIndex, bool readAll) => GetItems(startIndex, endIndex);

        internal void Attach(PstFile file, Folder parent)
        {
            foreach (var item in Items) item.Attach(file, Id);
            foreach (var folder in Folders) folder.Attach(file, this);
        }
    }
}
