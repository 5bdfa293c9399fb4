/*
 * Translates a LINQ Where over Flickr photos into one FlickrNet photo search. One object serves as
 * both queryable and provider: its Expression is a constant of itself, so Queryable.Where wraps
 * that constant in a Where call, and CreateQuery stores that call in a fresh PhotoQuery.
 * Enumerating that query walks the stored call and records each recognised property == constant
 * test in the filter fields. QueryPhotoExpression then runs the search with those fields and wraps
 * the matches. Enumerating a query with no stored Where throws, as do Execute and ElementType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using FlickrNet;

namespace LinqToFlickr
{
    public class PhotoQuery : IQueryable<FlickrPhoto>, IQueryProvider
    {
        /// <summary>
        /// Application key handed to each new Flickr client and copied into every query that
        /// CreateQuery makes.
        /// </summary>
        private string AppKey;
        /// <summary>
        /// Null on a query made by the public constructor; only CreateQuery sets it.
        /// </summary>
        Expression _expression;
        /// <summary>
        /// The filter fields stay null until ParseExpression finds a matching test, and
        /// QueryPhotoExpression reads them.
        /// </summary>
        private string _tags;
        private string _title;
        private string _photoId;
        private DateTime? _dateAdded;
        private string _userId;

        public PhotoQuery(string AppKey)
        {
            this.AppKey = AppKey;
        }

        #region Implementation of IQueryable<FlickrPhoto>

        /// <summary>
        /// Returns a new query that keeps only this expression, so chaining another operator
        /// replaces the stored Where and each query parses its own filters.
        /// </summary>
        public IQueryable<S> CreateQuery<S>(Expression expression)
        {
            var query = new PhotoQuery(AppKey);
            query._expression = expression;
            
            // The cast succeeds only when S is FlickrPhoto, the one element type this class
            // implements.
            return (IQueryable<S>) query;
        }

        public S Execute<S>(Expression expression)
        {
            throw new NotSupportedException();
        }

        IEnumerator<FlickrPhoto> IEnumerable<FlickrPhoto>.GetEnumerator()
        {
            // Works because the non-generic enumerator is a List<FlickrPhoto> enumerator, which
            // also implements IEnumerator<FlickrPhoto>.
            return (IEnumerator<FlickrPhoto>) ((IEnumerable) this).GetEnumerator();
        }

        #endregion

        #region Implementation of IQueryable

        public IQueryable CreateQuery(Expression expression)
        {
            return this.CreateQuery<FlickrPhoto>(expression);
        }
        
        public Type ElementType
        {
            get { throw new NotSupportedException(); }
        }

        public object Execute(Expression expression)
        {
            throw new NotSupportedException();
        }

        public Expression Expression
        {
            // Builds a new constant wrapping this instance on each read; it becomes the source
            // argument of the Where call that reaches CreateQuery.
            get { return Expression.Constant(this); }
        }

        public IQueryProvider Provider
        {
            get { return this; }
        }

        #endregion

        #region Implementation of IEnumerable

        IEnumerator IEnumerable.GetEnumerator()
        {
            var methodCall = _expression as MethodCallExpression;
            // Only a Where as the outermost call is handled; for example, Where(...).OrderBy(...)
            // stores the OrderBy call and throws here.
            if (methodCall == null || methodCall.Method.Name != "Where")
                throw new NotImplementedException();

            // The arguments are the source constant and the quoted lambda; || and comparisons other
            // than == throw, and nodes other than AndAlso, Quote, Lambda, Equal with an operator
            // method and Call are passed over.
            foreach(var expression in methodCall.Arguments)
            {
                ParseExpression(expression);
            }
            return QueryPhotoExpression();
        }

        private IEnumerator<FlickrPhoto> QueryPhotoExpression()
        {
            // Each enumeration builds a new client and runs a new search.
            Flickr flickr = new Flickr(AppKey);
            PhotoSearchOptions searchOptions = new PhotoSearchOptions();
            // Unset filters stay null and are passed as they are; the search takes no photo id, so
            // _photoId is applied to its results.
            searchOptions.Tags = _tags;
            searchOptions.Text = _title;
            searchOptions.UserId = _userId;
            if (_dateAdded != null)
                searchOptions.MinUploadDate = searchOptions.MaxUploadDate = (DateTime)_dateAdded;

            var photos = flickr.PhotosSearch(searchOptions);
            var resultPhotos = new List<FlickrPhoto>(photos.PhotoCollection.Count);
            foreach (Photo photo in photos.PhotoCollection)
            {
                // For example, with _photoId "42" only a result whose PhotoId is "42" is kept;
                // with no id filter every result is kept.
                if (_photoId == null || photo.PhotoId == _photoId)
                    resultPhotos.Add(new FlickrPhoto(photo));
            }
            return resultPhotos.GetEnumerator();
        }

        private void ParseExpression(Expression param)
        {
            switch (param.NodeType)
            {
                case ExpressionType.AndAlso:
                    AndAlso(param as BinaryExpression);
                    break;
                case ExpressionType.Quote:
                    ParseExpression(((UnaryExpression) param).Operand);
                    break;
                case ExpressionType.Lambda:
                    ParseExpression(((LambdaExpression) param).Body);
                    break;
                case ExpressionType.Equal:
                    // == arrives as an Equal node carrying op_Equality; read it as that call.
                    var equal = (BinaryExpression) param;
                    if (equal.Method != null)
                        MethodCall(Expression.Call(equal.Method, equal.Left, equal.Right));
                    break;
                case ExpressionType.Call:
                    // Calls other than op_Equality, such as p.Title.Equals("x"), reach MethodCall
                    // and add no filter.
                    MethodCall(param as MethodCallExpression);
                    break;
                case ExpressionType.OrElse:
                case ExpressionType.NotEqual:
                case ExpressionType.LessThan:
                case ExpressionType.LessThanOrEqual:
                case ExpressionType.GreaterThan:
                case ExpressionType.GreaterThanOrEqual:
                    // Cannot be sent as one search.
                    throw new NotImplementedException();
            }
        }

        private void MethodCall(MethodCallExpression methodCallExpression)
        {
            // Only op_Equality is recognised, with the member on the left and a constant on the
            // right: p.Title == "sunset" sets _title to "sunset", while "sunset" == p.Title sets
            // nothing.
            switch (methodCallExpression.Method.Name)
            {
                case "op_Equality":
                    if (methodCallExpression.Arguments[0].NodeType == ExpressionType.MemberAccess)
                    {
                        MemberExpression memberExpression = methodCallExpression.Arguments[0] as MemberExpression;
                        // The member must belong to a FlickrPhoto, so tests on other objects are
                        // passed over.
                        if (memberExpression.Expression.Type == typeof (FlickrPhoto))
                        {
                            if (methodCallExpression.Arguments[1].NodeType == ExpressionType.Constant)
                            {
                                ConstantExpression constantExpression = methodCallExpression.Arguments[1] as ConstantExpression;
                                // Url has no case, and a later test on the same property
                                // overwrites an earlier one because AndAlso parses left before
                                // right; Title == "a" && Title == "b" searches for "b".
                                switch (memberExpression.Member.Name)
                                {
                                    case "Title":
                                        // Comparing with null throws here, since Value is null.
                                        _title = constantExpression.Value.ToString();
                                        break;
                                    case "Tags":
                                        _tags = constantExpression.Value.ToString();
                                        break;
                                    case "PhotoId":
                                        _photoId = constantExpression.Value.ToString();
                                        break;
                                    case "DateAdded":
                                        // The constant must be a DateTime, which the cast stores
                                        // as a nullable.
                                        _dateAdded = (DateTime?) constantExpression.Value;
                                        break;
                                    case "UserId":
                                        _userId = constantExpression.Value.ToString();
                                        break;
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Both sides are parsed, so every filter joined with &amp;&amp; is applied; || throws in
        /// ParseExpression.
        /// </summary>
        private void AndAlso(BinaryExpression binaryExpression)
        {
            ParseExpression(binaryExpression.Left);
            ParseExpression(binaryExpression.Right);
        }
        #endregion
    }
}
