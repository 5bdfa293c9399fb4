/*
 * Carries one photo's fields for LINQ queries: the internal constructor copies them from a
 * FlickrNet Photo search result, while the public parameterless one leaves every field unset so
 * that query filters can name these properties.
 */
using System;
using FlickrNet;

namespace LinqToFlickr
{
    public class FlickrPhoto
    {
        /// <summary>
        /// Readonly with no setter, so only the Photo constructor fills it; an instance built with
        /// the parameterless constructor keeps a null Url.
        /// </summary>
        private readonly string _url;
        private string _photoId;
        private string _tags;
        private string _title;
        private DateTime _dateAdded;
        private string _userId;

        public FlickrPhoto()
        {
        }

        internal FlickrPhoto(Photo photo)
        {
            _photoId = photo.PhotoId;
            // Tags come from CleanTags rather than the raw tag text.
            _tags = photo.CleanTags;
            _title = photo.Title;
            _dateAdded = photo.DateAdded;
            _url = photo.WebUrl;
            _userId = photo.UserId;
        }

        public string Url { get { return _url; } }
        
        public string PhotoId
        {
            get { return _photoId; }
            set { _photoId = value; }
        }

        public string Tags
        {
            get { return _tags; }
            set { _tags = value; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public DateTime DateAdded
        {
            get { return _dateAdded; }
            set { _dateAdded = value; }
        }

        public string UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }
    }
}
