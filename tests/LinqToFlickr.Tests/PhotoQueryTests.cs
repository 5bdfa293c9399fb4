/*
 * Checks LINQ queries over PhotoQuery by the photo ids they return, searching the photos in
 * photos.xml through the FlickrNet search. One test runs the Demo program and compares its console
 * output. The rest build queries with where clauses or expression trees and enumerate them. The
 * last test expects NotImplementedException for queries that cannot be expressed as one search.
 */
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using LinqToFlickr;
using Xunit;

namespace LinqToFlickr.Tests
{
    public class PhotoQueryTests
    {
        [Fact]
        public void DemoPrintsThePhotosOfItsUserWithItsTag()
        {
            // Console output goes to a writer and is restored in finally, so a throwing Main does
            // not leave later tests writing into it.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                // Main is invoked with one empty string array as its arguments.
                Assembly.Load("Demo").EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Equal(
                "Title <Harbour at dawn>, Url http://www.flickr.com/photos/00000000@N00/1001/" + Environment.NewLine +
                "Title <Fish market>, Url http://www.flickr.com/photos/00000000@N00/1002/" + Environment.NewLine,
                output.ToString());
        }

        [Fact]
        public void TitleFilterGoesOutAsTheSearchText()
        {
            // Equality with "DAWN" still finds 1001, "Harbour at dawn", because the search matches
            // text case-insensitively inside title or tags.
            var photos = from p in new PhotoQuery("key") where p.Title == "DAWN" select p;

            Assert.Equal(new[] { "1001" }, photos.AsEnumerable().Select(p => p.PhotoId).ToArray());
        }

        [Fact]
        public void QueriesFromOneSourceKeepTheirOwnFilters()
        {
            var source = new PhotoQuery("key");
            var dawn = source.Where(p => p.Title == "DAWN");
            Assert.Equal(new[] { "1001" }, dawn.AsEnumerable().Select(p => p.PhotoId).ToArray());

            var bridgeOwner = source.Where(p => p.UserId == "11111111@N00");
            Assert.Equal(new[] { "1003" }, bridgeOwner.AsEnumerable().Select(p => p.PhotoId).ToArray());
            // Enumerating dawn again after bridgeOwner shows that the second Where left the first
            // query's filter untouched.
            Assert.Equal(new[] { "1001" }, dawn.AsEnumerable().Select(p => p.PhotoId).ToArray());
        }

        [Fact]
        public void PhotoIdFilterKeepsOnlyThatPhoto()
        {
            var photos = from p in new PhotoQuery("key") where p.PhotoId == "1002" select p;

            Assert.Equal(new[] { "1002" }, photos.AsEnumerable().Select(p => p.PhotoId).ToArray());
        }

        [Fact]
        public void DateAddedFilterKeepsPhotosUploadedOnThatDate()
        {
            var p = Expression.Parameter(typeof(FlickrPhoto), "p");
            var filter = Expression.Lambda<Func<FlickrPhoto, bool>>(
                Expression.Equal(Expression.Property(p, "DateAdded"), Expression.Constant(new DateTime(2006, 5, 14))), p);

            var photos = new PhotoQuery("key").Where(filter);

            Assert.Equal(new[] { "1002" }, photos.AsEnumerable().Select(photo => photo.PhotoId).ToArray());
        }

        [Fact]
        public void QueriesThatAreNotOneSearchThrow()
        {
            var photos = new PhotoQuery("key");

            // Each query is expected to throw only when enumeration starts at GetEnumerator.
            Assert.Throws<NotImplementedException>(() => photos.Take(1).GetEnumerator());
            Assert.Throws<NotImplementedException>(() => photos.Where(p => p.Title == "DAWN" || p.Title == "bridge").GetEnumerator());
            Assert.Throws<NotImplementedException>(() => photos.Where(p => p.Title != "DAWN").GetEnumerator());
        }
    }
}
