/*
 * In-memory tree of the Favorites folder. FavoriteFolder keeps an ArrayList of child folders and
 * links, and AddItem sets each child's Parent back-reference. Path and RelativePath are rebuilt on
 * every call by walking Parent links; RelativePath matches the keys FavRegistry stores. SortOrder
 * is assigned from outside and is the only thing CompareTo uses, so sorting a folder's Items
 * orders siblings by registry rank.
 */
using System;
using System.IO;
using System.Collections;

namespace Favorizer
{
    public abstract class FavoriteItem : IComparable
    {
        public string Name;
        public FavoriteFolder Parent;
        public int SortOrder;
        public string iconFile = string.Empty;
        public byte[] iconData;

        public virtual string DisplayName
        {
            get { return Name; } 
        }

        public string Path
        {
            get 
            { 
                if (Parent != null)
                    return System.IO.Path.Combine(Parent.Path, Name);
                return Name;
            }
        }

        public string RelativePath
        {
            get 
            { 
                // Root gives ""; child "Links" gives "\Links" trimmed to "Links"; a grandchild
                // gives "Links\Foo.url".
                if (Parent != null)
                    return (Parent.RelativePath + "\\" + Name).TrimStart('\\');
                return string.Empty;
            }
        }

        /// <summary>
        /// Any object that is not a FavoriteItem, null included, compares as equal.
        /// </summary>
        public int CompareTo(object obj)
        {
            int returnVal = 0;
            var compareItem = obj as FavoriteItem;
            if (compareItem != null) 
            {
                if (this.SortOrder > compareItem.SortOrder) 
                    returnVal = 1;
                else if (this.SortOrder < compareItem.SortOrder) 
                    returnVal = -1;
                else
                    returnVal = 0;
            }
            return returnVal;
        }
    }

    public class FavoriteFolder : FavoriteItem
    {
        private ArrayList favoriteItems;

        public ArrayList Items
        {
            get { return favoriteItems; }
        }

        public FavoriteFolder(string name)
        {
            Name = name;
            favoriteItems = new ArrayList();
        }

        public void AddItem(FavoriteItem item)
        {
            // Children must be added here rather than through Items, or Path, RelativePath and
            // UniqueID lose their parent chain.
            item.Parent = this;
            favoriteItems.Add(item);
        }

        public string UniqueID
        {
            get
            {
                if (Parent == null) return "Root";
                // Built from positions: the second child folder of the root is "Root_1" and its
                // first child is "Root_1_0", so IDs change whenever Items is reordered.
                return Parent.UniqueID + "_" + Parent.Items.IndexOf(this).ToString();
            }
        }

        /// <summary>
        /// Counts links recursively; any item that is not a FavoriteLink is cast to FavoriteFolder.
        /// </summary>
        public int GetLinkCount()
        {
            int count = 0;
            foreach (FavoriteItem fav in favoriteItems) 
            {
                if (fav is FavoriteLink) 
                    count ++;
                else
                    count += ((FavoriteFolder)fav).GetLinkCount();
            }
            return count;
        }
    }

    public class FavoriteLink : FavoriteItem
    {
        public string Url;

        public FavoriteLink(string linkFileName, string url)
        {
            Name = linkFileName;
            Url = url;
        }

        public override string DisplayName
        {
            get 
            {
                // Trim off the extension
                int ext = Name.LastIndexOf(".");
                // LoadItems only creates links from .lnk and .url files, so a dot is present;
                // "Foo.url" gives "Foo".
                return Name.Substring(0, ext); 
            }
        }
    }
}
