using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Favorizer.Tests
{
	public class FavRegistryTests
	{
		[Fact]
		public void SortOrderComesFromTheFolderGroupIgnoringCase()
		{
			FavoritesSeed.Start(Path.Combine(Path.GetTempPath(), "favorizer-tests", Guid.NewGuid().ToString("N")));
			FavoritesSeed.WriteOrder("", "Alpha.url", "Beta.url", "Work");
			FavoritesSeed.WriteOrder("Work", "Zed.url", "Ann.url");
			Registry.CurrentUser.CreateSubKey(FavoritesSeed.ORDER_ROOT + @"\Unsorted").Close();
			FavRegistry registry = new FavRegistry();
			registry.LoadFavorites();

			Assert.Equal(1, registry.GetSortOrder("BETA.URL"));
			Assert.Equal(2, registry.GetSortOrder("Work"));
			Assert.Equal(1, registry.GetSortOrder(@"Work\Ann.url"));
			Assert.Equal(10000, registry.GetSortOrder("Unknown.url"));
			// A folder with no saved order, with or without a key of its own, leaves its items at 0.
			Assert.Equal(0, registry.GetSortOrder(@"Other\Ann.url"));
			Assert.Equal(0, registry.GetSortOrder(@"Unsorted\Ann.url"));

			// So does a user who never saved any order.
			Registry.CurrentUser.DeleteSubKeyTree(FavoritesSeed.ORDER_ROOT);
			registry.LoadFavorites();
			Assert.Equal(0, registry.GetSortOrder("BETA.URL"));
		}
	}
}
