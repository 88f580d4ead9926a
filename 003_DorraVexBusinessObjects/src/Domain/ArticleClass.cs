/*
 * Names a class of articles and holds its articles, mirroring Article.ArticleClass. It also
 * declares two static integer values, 2 and 1, which can be read without an instance.
 */
using System.Collections;
using System.Collections.Generic;

namespace DorraVexBusinessObjects.Domain 
{
    public class ArticleClass
    {
        #region Properties
        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        public virtual ICollection<Article> ArticlesList { get; set; }

        #endregion

        #region ReadOnly Properties

        public static int DISHPLAN_CHECK_ARTICLE = 2;

        public static int NO_DISHPLAN_CHECK_ARTICLE = 1;

        #endregion
    }
}
