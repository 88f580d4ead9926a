/*
 * Groups articles under a name. ArticlesList holds the articles in the category, mirroring
 * Article.ArticleCategory, and is null until assigned.
 */
using System.Collections;
using System.Collections.Generic;

namespace DorraVexBusinessObjects.Domain 
{
    public class ArticleCategory
    {
        #region Properties

        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        public virtual ICollection<Article> ArticlesList { get; set; }

        #endregion

        #region ReadOnly Properties
        #endregion

    }
}
