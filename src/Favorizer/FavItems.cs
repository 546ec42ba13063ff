/*
 * Plain field holders that FavRegistry fills from a folder's binary "Order" value. Beyond the dump
 * their base class prints, only count (items to read), rank (sort position) and name (lookup key)
 * are read elsewhere.
 */
namespace Favorizer
{
	public class FavHeader : WritableObject
	{
		public int int1;
		public short lenData;
		public int int2;
		public int int3;
		public short short4;
		public int count;

		public FavHeader()
		{
		}
	}

	public class FavItem : WritableObject
	{
		public int int4;
		public short rank;
		public int int5;
		public short int6;
		public short int7;
		public int int8;
		public short int9;
		public short int10;
		public short int11;
		public string shortname;
		public byte[] between;
		public string name;
		public int int13;
		public int int14;
	
        public FavItem()
        {
            // Twenty bytes, because LoadItem stores one byte at index 0 and copies 19 more after
            // it.
            between = new byte[20];          
        }
    }
}
