using System;
using System.IO;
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
			FavRegistry registry = new FavRegistry();
			registry.LoadFavorites();

			Assert.Equal(1, registry.GetSortOrder("BETA.URL"));
			Assert.Equal(2, registry.GetSortOrder("Work"));
			Assert.Equal(1, registry.GetSortOrder(@"Work\Ann.url"));
			Assert.Equal(10000, registry.GetSortOrder("Unknown.url"));
			// A folder with no saved order leaves its items at 0.
			Assert.Equal(0, registry.GetSortOrder(@"Other\Ann.url"));
		}
	}
}
