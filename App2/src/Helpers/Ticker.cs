using Xamarin.Forms;

namespace App2.Helpers
{
    /// <summary>
    /// Horizontal scroller whose children sit in one horizontal StackLayout, IntContent, which is
    /// its Content.
    /// </summary>
    class Ticker : ScrollView			     
	{
		StackLayout IntContent;
		public Ticker ()
		{
			IntContent = new StackLayout ();
			IntContent.HorizontalOptions = LayoutOptions.StartAndExpand;	
			IntContent.VerticalOptions = LayoutOptions.StartAndExpand;
			IntContent.Orientation = StackOrientation.Horizontal;
			Orientation = ScrollOrientation.Horizontal;
			Content = IntContent;

		}
		public void addChild(View child)
		{
			IntContent.Children.Add (child);
		}
	}
}
