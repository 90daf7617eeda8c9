/*
 * Orders NavigationHelperData values by DistanceOrthoMiles, nearest first, for both the generic
 * and the non-generic comparer interfaces; the non-generic method casts its arguments and
 * delegates to the typed one.
 */
using System.Collections;
using System.Collections.Generic;

public class NavigationHelperDataSorter : IComparer, IComparer<NavigationHelperData>
{
    public NavigationHelperDataSorter()
    { }

	public int Compare(NavigationHelperData data1, NavigationHelperData data2)
    {
        // NaN distances sort last and tie with each other, so {NaN, 3, 1} sorts to {1, 3, NaN};
        // plain < and > alone would call NaN equal to everything.
        if (float.IsNaN(data1.DistanceOrthoMiles))
        {
            if (float.IsNaN(data2.DistanceOrthoMiles)) return 0;
            else return +1;
        }
        if (float.IsNaN(data2.DistanceOrthoMiles))
            return -1; // on est sûr que data1 n'est pas NaN

        if (data1.DistanceOrthoMiles < data2.DistanceOrthoMiles)
            return -1;
        if (data1.DistanceOrthoMiles > data2.DistanceOrthoMiles)
            return +1;
        return 0;
    }

    int IComparer.Compare(object data1, object data2)
    {
        return Compare((NavigationHelperData)data1, (NavigationHelperData)data2);
    }
}
