/*
 * Sorts HtmlMeta controls by Name, placing null entries first; if the comparison throws, for
 * example on a null Name, the pair counts as equal.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.HtmlControls;

namespace Quaretix.InShop.LayoutModule {

  public class MetaNameComparer : IComparer<HtmlMeta> {

    /// <summary>
    /// Implemented explicitly, so it is reachable only through IComparer&lt;HtmlMeta&gt;, e.g. when
    /// passed to List.Sort.
    /// </summary>
    int IComparer<HtmlMeta>.Compare(HtmlMeta meta1, HtmlMeta meta2) {
      try {
        if (meta1 == null && meta2 == null)
          return 0;
        if (meta1 == null)
          return -1;
        if (meta2 == null)
          return 1;

        // String.CompareTo uses culture-sensitive ordering, so "a" sorts before "B" under common
        // cultures.
        return meta1.Name.CompareTo(meta2.Name);
      }
      catch {
        return 0;
      }    
    }

  }
}
