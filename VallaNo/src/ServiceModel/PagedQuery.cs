/*
 * Builds paged SQL queries and carries their results. PagedQuery assembles a SqlSelect through
 * overridable hooks and renders either the page query or a matching count query.
 * PagedResult.Generate runs the count first, derives page metrics from it with SetMetrics, then
 * reads the page rows into items, turning any failure into a failed result. The SecureDataProvider
 * overloads demand authentication and permission before delegating to the database overload.
 */
using System;
using System.Collections.Generic;
using VallaNo.Data;
using System.Runtime.Serialization;
using System.Linq;

namespace VallaNo.ServiceModel {

    [Serializable, DataContract]
    public class PagedQuery {
        /// <summary>
        /// Pages are numbered from 1; PageSize starts at 0, which leaves ToSql unpaged.
        /// </summary>
        public PagedQuery()
            : base() {
            PageNumber = 1;
        }

        [DataMember]
        public int PageNumber { get; set; }
        [DataMember]
        public int PageSize { get; set; }

        /// <summary>
        /// The hooks run in a fixed order: SetupSelect, then the row-number ordering and page
        /// settings, then ApplyConditions. The select is therefore already set up when conditions
        /// are added.
        /// </summary>
        public virtual string ToSql() {
            SqlSelect select = new SqlSelect();
            SetupSelect(select);
            // Only a PageSize above 1 turns on paging, so a size of 0 or 1 returns every matching
            // row.
            if(PageSize > 1) {
                SetRowNumberOrderBy(select);
                select.CurrentPage = PageNumber;
                select.PageSize = PageSize;
            }

            ApplyConditions(select);
            return select.ToString();
        }

        /// <summary>
        /// Uses the same setup and conditions as ToSql but no ordering or paging, so the count
        /// covers every row that the filter matches.
        /// </summary>
        public virtual string ToCountSql() {
            SqlSelect select = new SqlSelect();
            SetupSelect(select);
            ApplyConditions(select);
            return select.ToCountSql();
        }

        /// <summary>
        /// All three hooks do nothing here, so a subclass supplies the query content by overriding
        /// them.
        /// </summary>
        protected virtual void SetRowNumberOrderBy(SqlSelect select) {
            
        }

        protected virtual void SetupSelect(SqlSelect select) {
        }

        protected virtual void ApplyConditions(SqlSelect select) {
        }
    }

    /// <summary>
    /// Items are also exposed through IEnumerable, so a page can be enumerated directly.
    /// </summary>
    [Serializable, DataContract]
    public class PagedResult<T> : IResult, IEnumerable<T>  where T : class {
        public PagedResult()
            : base() {
            // Identity starts at -1 here, unlike ListResult, whose constructor uses 0.
            Succeeded = true;
            Identity = -1;
            Exception = Tag = ErrorMessage = string.Empty;
            Items = new List<T>();
        }

        /// <summary>
        /// Indicates whether the service was truly successful
        /// </summary>
        [DataMember]
        public bool Succeeded { get; set; }

        /// <summary>
        /// Friendly service error message
        /// </summary>
        [DataMember]
        public string ErrorMessage { get; set; }
        [DataMember]
        public int CurrentPage { get; set; }
        [DataMember]
        public int PageCount { get; set; }
        [DataMember]
        public int PageSize { get; set; }
        [DataMember]
        public int TotalItems { get; set; }
        [DataMember]
        public List<T> Items { get; set; }

        /// <summary>
        /// Page count is a ceiling division: 45 items at size 10 gives 4 from the truncated
        /// quotient plus 1 for the remainder, so 5. A PageSize of 0 or less leaves one page, and 0
        /// items at size 10 gives 0 pages. The requested page is clamped to 1..PageCount, so page 9
        /// of 5 becomes 5, and with 0 pages it is still 1.
        /// </summary>
        public void SetMetrics(int count, int pageNumber, int pageSize) {
            TotalItems = count;
            PageSize = pageSize;
            int pc = 1;
            if (PageSize > 0) {
                pc = (int)(((double)count / (double)PageSize));
                if (count % PageSize > 0) ++pc;
            }
            PageCount = pc;
            CurrentPage = Math.Max(1, Math.Min(pc, pageNumber));
        }

        /// <summary>
        /// Shows the 1-based item range of the current page: page 2 at size 10 of 45 gives 11 to
        /// 20, and page 5 gives 41 to 45 because the upper bound is capped at TotalItems. Without
        /// page metrics, a non-empty result shows the all-items text and an empty one an empty
        /// string.
        /// </summary>
        public string CountDescriptor {
            get {
                if (this.PageCount > 0 && this.PageSize > 0 && this.CurrentPage > 0) {
                    int cur = ((this.CurrentPage - 1) * this.PageSize) + 1;
                    int max = Math.Min(cur + this.PageSize - 1, this.TotalItems);
                    return string.Format(LanguageResources.PAGED_RESULT_COUNT_FORMAT, cur, max, this.TotalItems, this.PageCount);
                }
                else if (this.TotalItems > 0) {
                    return LanguageResources.PAGED_RESULT_ALL_ITEMS;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Generic in E apart from the class's T, so callers choose the item type here. The count
        /// runs before the page query. Any exception, including an int cast of a scalar of another
        /// type, discards partial items and returns FromException.
        /// </summary>
        public static PagedResult<E> Generate<E>(DbProvider provider, PagedQuery query) where E : class, IDbReadable, new() {
            PagedResult<E> page = new PagedResult<E>();
            try {
                //Handle the count query.
                int count = (int)provider.ExecuteScalar(query.ToCountSql(), System.Data.CommandType.Text);
                page.PageSize = query.PageSize;
                page.SetMetrics(count, query.PageNumber, query.PageSize);

                // The mapper is disposed when the loop ends or throws; each row becomes a new E
                // filled through IDbReadable.Read.
                using (DataReaderMapper mapper = provider.ExecuteMapper(query.ToSql(), System.Data.CommandType.Text)) {
                    while (mapper.Read()) {
                        E it = new E();
                        it.Read(mapper);
                        page.Items.Add(it);
                    }
                }
                page.Succeeded = true;
            }
            catch (Exception ex) {
                page = PagedResult<E>.FromException(ex);
            }

            return page;
        }

        /// <summary>
        /// These overloads default to no authentication demand and, with an empty permission, no
        /// permission demand.
        /// </summary>
        public static PagedResult<E> Generate<E>(SecureDataProvider provider, PagedQuery query) where E : class, IDbReadable, new() {
            return Generate<E>(provider, query, false, string.Empty);
        }

        public static PagedResult<E> Generate<E>(SecureDataProvider provider, PagedQuery query, bool authenticated) where E : class, IDbReadable, new() {
            return Generate<E>(provider, query, authenticated, string.Empty);
        }

        public static PagedResult<E> Generate<E>(SecureDataProvider provider, PagedQuery query, string permission) where E : class, IDbReadable, new() {
            return Generate<E>(provider, query, false, permission);
        }

        /// <summary>
        /// Authentication is demanded before the permission. If either demand throws, the result is
        /// a failed one and no SQL runs.
        /// </summary>
        public static PagedResult<E> Generate<E>(SecureDataProvider provider, PagedQuery query, bool authenticated, string permission) where E : class, IDbReadable, new() {
            PagedResult<E> page = new PagedResult<E>();
            try {
                if (authenticated) provider.DemandAuthentication();
                if (!string.IsNullOrEmpty(permission)) provider.DemandPermission(permission);
                page = Generate<E>(provider.Database, query);
            }
            catch(Exception ex){
                page = PagedResult<E>.FromException(ex);
            }
            return page;
        }

        public IEnumerator<T> GetEnumerator() {
            return Items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return Items.GetEnumerator();
        }

        [DataMember]
        public long Identity {
            get; set;
        }

        [DataMember]
        public string Exception { get; set; }

        [DataMember]
        public string Tag { get; set; }

        public static PagedResult<T> Success {
            get { return new PagedResult<T>(); }
        }

        /// <summary>
        /// Returns a default/empty PagedResult, indicating a negative result
        /// </summary>
        public static PagedResult<T> Empty {
            get {
                return new PagedResult<T>() { Succeeded = false, Identity = -1, ErrorMessage = string.Empty, Exception = string.Empty, Tag = string.Empty };
            }
        }

        public static PagedResult<T> FromError(string format, params object[] args) {
            return new PagedResult<T>() { Succeeded = false, ErrorMessage = string.Format(format, args) };
        }

        public static PagedResult<T> FromResult(bool succeeded, string format, params object[] args) {
            return new PagedResult<T>() { Succeeded = succeeded, ErrorMessage = string.Format(format, args) };
        }

        /// <summary>
        /// As in ListResult, only the message survives and Exception stays empty.
        /// </summary>
        public static PagedResult<T> FromException(Exception ex) {
            Error.PublishQuietly(ex);
            return new PagedResult<T>() { ErrorMessage = ex.Message, Succeeded = false, Identity = -1, Exception = string.Empty };
        }

        public void ThrowOnFail() {
            if (!Succeeded) {
                if (!string.IsNullOrEmpty(Exception)) {
                    throw new Exception(Exception);
                }
                else if (!string.IsNullOrEmpty(ErrorMessage)) {
                    throw new Exception(ErrorMessage);
                }
                else {
                    throw new Exception(LanguageResources.ERROR_UNKNOWN_SERVICE_RESULT_FAILURE);
                }
            }
        }

        public void Append(string error) {
            if (!string.IsNullOrEmpty(error)) {
                this.Succeeded = false;
                this.ErrorMessage += string.Format("{0}\r\n", error);
            }
        }

        /// <summary>
        /// Merges only items and failure messages; the page metrics of both results are left
        /// unchanged.
        /// </summary>
        public void Append(IResult result) {
            if (result != null) {
                if (!result.Succeeded) Append(result.ErrorMessage);
                else if (result is PagedResult<T> pr) {
                    this.Items.AddRange(pr.Items);
                }
            }
        }

        public PagedResult<T> OnSuccess(Action<PagedResult<T>> action) {
            if(Succeeded && action != null) {
                action(this);
            }
            return this;
        }

        public PagedResult<T> OnFailed(Action<PagedResult<T>> action) {
            if(!Succeeded && action != null) {
                action(this);
            }
            return this;
        }

        public PagedResult<T> Then(Action<PagedResult<T>> action) {
            if(action != null) {
                action(this);
            }
            return this;
        }
    }
}
