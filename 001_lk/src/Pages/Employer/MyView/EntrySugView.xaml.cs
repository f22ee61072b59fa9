/*
 * Provides a text entry with a drop-down suggestion list: typing either filters an in-memory item
 * array at once or, after a delay, asks a loader for matching items, then shows up to a set number
 * of them under the entry. Text changes, focus and timer ticks all go through one handler that
 * first moves itself onto the main thread. Tapping a suggestion writes its text into the entry,
 * stores it as the selection and raises an event when the selection changes. A flag mutes the
 * handler while the control writes the entry text itself, and one timer field holds the pending
 * lookup, so a new keystroke or a tap cancels it.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Timers;
using System.Threading.Tasks;

namespace lk.Pages.Employer.MyView
{
  [Xamarin.Forms.Xaml.XamlCompilation( Xamarin.Forms.Xaml.XamlCompilationOptions.Compile )]
  public partial class EntrySugView : Xamarin.Forms.ContentView
  {
    public int RowHeight { get { return (int)GetValue( RowHeightProperty ); } set { SetValue( RowHeightProperty, value ); } }
    public int MaxSugItems { get { return (int)GetValue( MaxSugItemsProperty ); } set { SetValue( MaxSugItemsProperty, value ); } }
    /// <summary>
    /// With the default of 1 an empty entry shows no suggestions; with 0 an empty entry lists the
    /// first MaxSugItems items of ItemsSource.
    /// </summary>
    public uint MinSugLength { get { return (uint)GetValue( MinSugLengthProperty ); } set { SetValue( MinSugLengthProperty, value ); } }
    public bool TextSearchStartOnly { get { return (bool)GetValue( TextSearchStartOnlyProperty ); } set { SetValue( TextSearchStartOnlyProperty, value ); } }

    public ItemModel[] ItemsSource { get { return (ItemModel[])GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
    public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
    public Xamarin.Forms.Grid Container { get { return grid; } }
    public Xamarin.Forms.ListView List { get { return sugList; } }
    public Xamarin.Forms.Entry Entry { get { return textBox; } }
    public Xamarin.Forms.ScrollView ManageScroll { get; set; }

    /// <summary>
    /// Changed only by tapping a suggestion; typing in the entry leaves the last choice in place.
    /// </summary>
    public ItemModel Selected { get; protected set; }
    public delegate void SelectedFromListDelegate( ItemModel item );
    /// <summary>
    /// Starts with an empty handler, so raising the event needs no null check even when nobody
    /// subscribed.
    /// </summary>
    public event SelectedFromListDelegate SelectedFromList = ( ItemModel item ) => { };
      
    public IDataLoader ItemsSourceLoader { get; set; }
    /// <summary>
    /// Milliseconds to wait after the last keystroke before the loader is called; the constructor
    /// sets 1500.
    /// </summary>
    public int DataRequestDelay { get; set; }

    public EntrySugView() {
      InitializeComponent();
      DataRequestDelay = 1500;
    }

    public class ItemModel
    {
      public ItemModel( string text = "" ) { Text = text; }
      public string Text { get; set; }
      public override string ToString() { return Text; }
    }

    public interface IDataLoader {
      Task<ItemModel[]> LoadItems( EntrySugView sender, string mask );
    }

    // *********** RowHeight (bindable) ***********
    public static readonly Xamarin.Forms.BindableProperty RowHeightProperty = Xamarin.Forms.BindableProperty.Create( "RowHeight", typeof( int ), typeof( EntrySugView ), 32, propertyChanged:null );
    // *********** MaxSugItems (bindable) ***********
    public static readonly Xamarin.Forms.BindableProperty MaxSugItemsProperty = Xamarin.Forms.BindableProperty.Create( "MaxSugItems", typeof( int ), typeof( EntrySugView ), 5, propertyChanged:null );
    // *********** MinSugLength (bindable) ***********
    public static readonly Xamarin.Forms.BindableProperty MinSugLengthProperty = Xamarin.Forms.BindableProperty.Create( "MinSugLength", typeof( uint ), typeof( EntrySugView ), (uint)1, propertyChanged:null );
    // *********** TextSearchStartOnly (bindable) ***********
    public static readonly Xamarin.Forms.BindableProperty TextSearchStartOnlyProperty = Xamarin.Forms.BindableProperty.Create( "TextSearchStartOnly", typeof( bool ), typeof( EntrySugView ), true, propertyChanged:null );
    // *********** ItemsSource (bindable) ***********
    public static readonly Xamarin.Forms.BindableProperty ItemsSourceProperty = Xamarin.Forms.BindableProperty.Create("ItemsSource", typeof(ItemModel[]), typeof(EntrySugView), null, propertyChanged:null );
    // *********** Text (bindable) ***********
    public static readonly Xamarin.Forms.BindableProperty TextProperty = Xamarin.Forms.BindableProperty.Create("Text", typeof(string), typeof(EntrySugView), null, propertyChanged:null );

    /// <summary>
    /// Set only around the entry write in the tap handler, so that write does not start a new
    /// search and reopen the list.
    /// </summary>
    private bool preventTextChangeHandling = false;
    /// <summary>
    /// Holds at most one pending loader request; closing it and setting it to null is how a pending
    /// request is cancelled.
    /// </summary>
    private Timer delayTimer;

    private ItemModel[] GetTopItems( System.Collections.Generic.IEnumerable<ItemModel> elems )
    {
      // Keeps source order and cuts to MaxSugItems, so with the default of 5 only the first five
      // matches appear.
      return elems.Take( MaxSugItems ).ToArray();
    }

    private async void OnTextChanged( string text, bool byTimer = false )
    {
      try
      {
        // Timer ticks arrive off the UI thread, and the list and indicator must be changed on the
        // main thread, so the call is re-posted there with the same arguments.
        if( Dispatcher.IsInvokeRequired ) {
          Dispatcher.BeginInvokeOnMainThread( () => OnTextChanged( text, byTimer ) );
          return;
        }

        if( preventTextChangeHandling )
          return;

        ItemModel[] items = new ItemModel[] { };
        bool lastVis = sugList.IsVisible;

        text = text ?? "";
        if( (ItemsSource != null || ItemsSourceLoader != null) && text.Length >= MinSugLength )
        {
          System.Collections.Generic.IEnumerable<ItemModel> srccol = null;
          // A loader, when set, takes precedence over ItemsSource.
          if( ItemsSourceLoader != null )
          {
            // Each keystroke drops the pending request: typing "a" then "b" quickly starts a timer
            // for "a", replaces it with one for "b", and only "b" reaches the loader after the
            // delay.
            if( delayTimer != null ) {
              delayTimer.Close(); delayTimer = null;
            }
            if( byTimer == false )
            {
              delayTimer = new Timer( DataRequestDelay );
              delayTimer.AutoReset = false;
              delayTimer.Elapsed += (object sender, ElapsedEventArgs e) =>
              {
                // The timer call passes byTimer true so the second pass skips starting another
                // timer and goes on to the load.
                OnTextChanged( text, true );
              };
              delayTimer.Start();
              return;
            }
              
            // The wait indicator stays up only for the duration of the loader call.
            indWait.IsVisible = true;
            try
            {
              srccol = await ItemsSourceLoader.LoadItems( this, text );
            }
            catch( Exception ex ) 
            {
              // A failed load is reported to the user and treated as no results, which hides the
              // list.
              await Xamarin.Forms.Application.Current.MainPage.DisplayAlert( "Ошибка", $"{ex.Message}", "OK" );
              srccol = new ItemModel[] { };
            }
            indWait.IsVisible = false;
          }
          else if( MinSugLength < 1 && text.Length < 1 )
            srccol = ItemsSource;
          else if( TextSearchStartOnly )
            srccol = ItemsSource.Where( x => x.Text != null && x.Text.StartsWith( text, StringComparison.InvariantCultureIgnoreCase ) );
          else
            srccol = ItemsSource.Where( x => x.Text != null && CultureInfo.InvariantCulture.CompareInfo.IndexOf( x.Text, text, CompareOptions.IgnoreCase ) >= 0 );
          items = GetTopItems( srccol );
        }

        if( items.Length > 0 ) 
        {
          // Height is always MaxSugItems rows of the list's own RowHeight, even when fewer match:
          // two matches with 5 and 32 still give 160.
          if( sugList.RowHeight > 0 )
            sugList.HeightRequest = MaxSugItems * sugList.RowHeight;
          sugList.ItemsSource = items;
          // Scrolling happens only when the list was hidden, so refreshing an open list does not
          // move the page.
          if( lastVis == false ) {
            sugList.IsVisible = true;
            if( ManageScroll != null )
              await ManageScroll.ScrollToAsync( sugList, Xamarin.Forms.ScrollToPosition.Start, true );
          }
        } 
        else
          sugList.IsVisible = false;
      }
      catch( Exception ) 
      {
      }
    }

    private void textBox_TextChanged( object sender, Xamarin.Forms.TextChangedEventArgs e )
    {
      OnTextChanged( e.NewTextValue, false );
    }

    private void sugList_ItemTapped( object sender, Xamarin.Forms.ItemTappedEventArgs e )
    {
      Xamarin.Forms.ListView lv = sender as Xamarin.Forms.ListView;
      ItemModel oldSelected = Selected;
      // A tap with no selected item clears Selected instead of keeping the previous choice.
      if( lv?.SelectedItem == null )
        Selected = null;
      else
      {
        Selected = lv.SelectedItem as ItemModel;
        // A lookup still pending from earlier typing would reopen the list after the choice.
        if( delayTimer != null ) {
          delayTimer.Close(); delayTimer = null;
        }
        preventTextChangeHandling = true;
        // Writes the item's ToString, which is its Text, while the mute flag keeps this from
        // triggering a search.
        textBox.Text = lv.SelectedItem.ToString();
        preventTextChangeHandling = false;
        // Clears the list's own selection so no row is still highlighted when the list opens
        // again.
        lv.SelectedItem = null;
        lv.IsVisible = false;
      }
      // Compares references, so picking a different item object with the same text still raises
      // the event.
      if( oldSelected != Selected )
        SelectedFromList( Selected );
    }

    private void textBox_Unfocused( object sender, Xamarin.Forms.FocusEventArgs e )
    {
      sugList.IsVisible = false;
    }

    private void textBox_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
    {
      // Only local filtering reruns on focus, showing suggestions for the text already present;
      // with a loader set, focusing sends no request.
      if( ItemsSourceLoader == null )
        OnTextChanged( textBox.Text, false );
    }
  }
}
