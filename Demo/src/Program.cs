/*
 * Queries a PhotoQuery source for one user's photos carrying a given tag, then prints each
 * result's title and URL to the console.
 */
using System;
using System.Linq;
using LinqToFlickr;
using System.Linq.Expressions;

namespace Demo
{
    class Program
    {
        static void Main(string[] args)
        {
            var photos = new PhotoQuery("YOUR_FLICKR_API_KEY");

            // Both conditions are joined with &&, so a photo must match both.
            var sk = from p in photos
                              where p.UserId == "00000000@N00" 
                                  && (p.Tags == "seltavex")
                              select p;

            foreach(var p in sk)
            {
                Console.WriteLine("Title <{0}>, Url {1}", p.Title, p.Url);
            }
        }
    }
}
