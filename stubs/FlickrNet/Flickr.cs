// Stand-in for the FlickrNet client library and the Flickr photo service together: the search runs
// for real over the photos in photos.xml, copied beside the program that uses it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace FlickrNet
{
    public class Flickr
    {
        // The API key is taken and not checked.
        public Flickr(string apiKey)
        {
        }

        public Photos PhotosSearch(PhotoSearchOptions options)
        {
            var photos = new Photos();
            var file = Path.Combine(AppContext.BaseDirectory, "photos.xml");
            foreach (var element in XDocument.Load(file).Root.Elements("photo"))
            {
                var photo = new Photo
                {
                    PhotoId = (string) element.Attribute("id"),
                    UserId = (string) element.Attribute("owner"),
                    Title = (string) element.Attribute("title"),
                    CleanTags = (string) element.Attribute("tags"),
                    DateAdded = DateTime.ParseExact((string) element.Attribute("dateupload"), "yyyy-MM-dd",
                                                    CultureInfo.InvariantCulture)
                };
                // Every matching photo is returned in file order with no paging, unlike Flickr,
                // whose search returns one page of at most 100 results by default.
                if (options.Matches(photo))
                    photos.PhotoCollection.Add(photo);
            }
            return photos;
        }
    }

    public class PhotoSearchOptions
    {
        public string Tags { get; set; }
        public string Text { get; set; }
        public string UserId { get; set; }
        public DateTime MinUploadDate { get; set; }
        public DateTime MaxUploadDate { get; set; }

        internal bool Matches(Photo photo)
        {
            if (UserId != null && photo.UserId != UserId)
                return false;
            var photoTags = photo.CleanTags.Split(' ');
            if (Tags != null && !Array.Exists(Tags.Split(','), tag => Array.IndexOf(photoTags, tag.Trim()) >= 0))
                return false;
            // Only title and tags are searched here, whereas Flickr's text search also covers the
            // description.
            if (Text != null && !photo.Title.Contains(Text, StringComparison.OrdinalIgnoreCase)
                             && !photo.CleanTags.Contains(Text, StringComparison.OrdinalIgnoreCase))
                return false;
            if (MaxUploadDate != DateTime.MinValue && photo.DateAdded > MaxUploadDate)
                return false;
            return photo.DateAdded >= MinUploadDate;
        }
    }

    public class Photos
    {
        public List<Photo> PhotoCollection { get; } = new List<Photo>();
    }

    public class Photo
    {
        public string PhotoId { get; set; }
        public string UserId { get; set; }
        public string Title { get; set; }
        public string CleanTags { get; set; }
        public DateTime DateAdded { get; set; }

        public string WebUrl
        {
            get { return "http://www.flickr.com/photos/" + UserId + "/" + PhotoId + "/"; }
        }
    }
}
