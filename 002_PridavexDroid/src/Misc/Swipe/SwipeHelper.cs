/*
 * Adds swipe-left-to-reveal buttons to RecyclerView rows. The class is its own ItemTouchHelper
 * callback: OnChildDraw asks the subclass for a row's buttons, caches them by adapter position,
 * shrinks the row's travel to the buttons' total width and draws them in the gap. OnSwiped records
 * the open row, and OnTouch, set on the RecyclerView, forwards taps inside that row to a gesture
 * detector that hit-tests the buttons, while touches elsewhere close it. Rows close by queuing
 * their positions and calling NotifyItemChanged so they are rebound in place. Disabling swipe, or
 * a data change that leaves the adapter empty, clears all state.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Pridavex.Droid.Misc.Swipe
{
  public abstract class SwipeHelper : ItemTouchHelper.SimpleCallback, View.IOnTouchListener
  {
    private class SwipeGestureListener : GestureDetector.SimpleOnGestureListener
    {
      private readonly Func<List<UnderlayButton>>         _getButtonsFunc;

      public SwipeGestureListener(Func<List<UnderlayButton>> getButtonsFunc)
      {
        _getButtonsFunc = getButtonsFunc;
      }

      public override bool OnSingleTapConfirmed(MotionEvent e)
      {
        foreach (var button in _getButtonsFunc())
        {
          if (button.OnClick(e.GetX(), e.GetY()))
            break;
        }
        
        return true;
      }
    }

    private class DataChangedListener : RecyclerView.AdapterDataObserver
    {
      private readonly Action _onRangeChanged;

      public DataChangedListener(Action onRangeChanged)
      {
        _onRangeChanged = onRangeChanged;
      }

      public override void OnChanged()
      {
        _onRangeChanged?.Invoke();
      }
    }

    protected readonly RecyclerView ParentRecyclerView;
    private readonly WeakReference<Context>                _contextWeak;
    private readonly GestureDetector                       _gestureDetector;
    /// <summary>
    /// Holds the buttons of one position at most, because OnChildDraw clears it before caching a
    /// new row.
    /// </summary>
    private readonly Dictionary<int, List<UnderlayButton>> _buttonsBuffer;
    /// <summary>
    /// Positions of rows to rebind so they slide back; TryAddToQueue keeps entries unique.
    /// </summary>
    private readonly Queue<int>                             _recoverQueue;
    private readonly int                                       _underlayButtonWidth;
    private List<UnderlayButton>                             _buttons;
    /// <summary>
    /// Adapter position of the open row; negative means none.
    /// </summary>
    private int                              _swipedPos      = -1;
    private float                            _swipeThreshold = 0.5f;
    private bool                             _swipeEnabled   = true;

    /// <summary>
    /// Fills underlayButtons for the given row; called only when no cached list exists for its
    /// position.
    /// </summary>
    protected abstract void InstantiateUnderlayButton(RecyclerView.ViewHolder viewHolder, List<UnderlayButton> underlayButtons);

    protected Context Context
    {
      get
      {
        return _contextWeak.TryGetTarget(out var value)
                 ? value
                 : null;
      }
    }

    protected List<UnderlayButton> Buttons => _buttons;
    public override bool IsItemViewSwipeEnabled => _swipeEnabled;

    /// <summary>
    /// No drag directions and only leftward swipes are enabled.
    /// </summary>
    public SwipeHelper(Context context, RecyclerView recyclerView) : base(0, ItemTouchHelper.Left)
    {
      _buttons       = new List<UnderlayButton>();
      // The lambda reads Buttons at tap time, so the listener sees the list assigned later in
      // OnSwiped.
      _gestureDetector   = new GestureDetector(context, new SwipeGestureListener(() => Buttons));
      _buttonsBuffer     = new Dictionary<int, List<UnderlayButton>>();
      _recoverQueue       = new Queue<int>();
      // Width of one button in pixels; 0 when Resources is null, which makes the revealed area
      // zero wide.
      _underlayButtonWidth = context.Resources?.GetDimensionPixelSize(Resource.Dimension.swipe_width) ?? 0;
      _contextWeak       = new WeakReference<Android.Content.Context> (context);
      ParentRecyclerView         = recyclerView;

      ParentRecyclerView.SetOnTouchListener(this);
      // The adapter must already be set here. Any full data change calls ResetBuffers, which
      // clears state only if the adapter is empty.
      ParentRecyclerView.GetAdapter().RegisterAdapterDataObserver(new DataChangedListener(() => ResetBuffers()));
      AttachSwipe();
    }

    public void SetSwipeEnabled(bool enabled)
    {
      // Before the flag is cleared, the open row is queued and closed, and every cache is emptied.
      if (!enabled)
      {
        TryAddToQueue(_swipedPos);
        RecoverSwipedItem();
        ResetBuffers(true);
      }

      _swipeEnabled = enabled;
    }

    public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
    {
      return false;
    }

    public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
    {
      if (!_swipeEnabled)
        return;

      var pos = viewHolder.AdapterPosition;

      // A different row was swiped, so the previously open row is queued to slide back.
      if (_swipedPos != pos)
        TryAddToQueue(_swipedPos);

      _swipedPos = pos;

      if (_buttonsBuffer.ContainsKey(_swipedPos))
        _buttons = _buttonsBuffer[_swipedPos];
      else
      {
        _buttons.Clear();
        _buttonsBuffer.Clear();
      }

      // With 2 buttons and a 200-pixel swipe_width this gives 0.5 * 2 * 200 = 200.
      _swipeThreshold = 0.5f * _buttons.Count * _underlayButtonWidth;
      // The newly swiped row is not queued, so only earlier rows are rebound and this one stays
      // open.
      RecoverSwipedItem();
    }

    public override float GetSwipeThreshold(RecyclerView.ViewHolder viewHolder)
    {
      return _swipeThreshold;
    }

    public override float GetSwipeEscapeVelocity(float defaultValue)
    {
      // One tenth of the framework default.
      return 0.1f * defaultValue;
    }

    public override float GetSwipeVelocityThreshold(float defaultValue)
    {
      // Five times the framework default.
      return 5f * defaultValue;
    }

    public override void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
    {
      var pos      = viewHolder.AdapterPosition;
      var itemView = viewHolder.ItemView;
      var newDX    = dX;

      // A negative position means the holder is no longer bound to an adapter item; storing it
      // makes OnTouch ignore touches.
      if (pos < 0)
      {
        _swipedPos = pos;
        return;
      }

      // Buttons are drawn only for a leftward swipe while swiping is enabled; otherwise the row
      // moves by the unchanged dX.
      if (_swipeEnabled && actionState == ItemTouchHelper.ActionStateSwipe && dX < 0f)
      {
        var buffer = new List<UnderlayButton>();

        if (!_buttonsBuffer.ContainsKey(pos))
        {
          InstantiateUnderlayButton(viewHolder, buffer);

          _buttonsBuffer.Clear();
          _buttonsBuffer[pos] = buffer;
        }
        else
          buffer = _buttonsBuffer[pos];

        // Maps finger travel onto the buttons' width, e.g. dX -540 on a 1080-pixel row with 2
        // buttons of 200 gives -540 * 2 * 200 / 1080 = -200.
        newDX = dX * buffer.Count * _underlayButtonWidth / itemView.Width;

        DrawButtons(c, itemView, buffer, pos, newDX);
      }

      base.OnChildDraw(c, recyclerView, viewHolder, newDX, dY, actionState, isCurrentlyActive);
    }

    public bool OnTouch(View v, MotionEvent e)
    {
      // Returning false here and below leaves the event for the RecyclerView's own handling.
      if (!_swipeEnabled || _swipedPos < 0)
        return false;

      var touchPoint         = new Point((int)e.RawX, (int)e.RawY);
      // Null when the open row has been scrolled out of view.
      var swipedViewHolder   = ParentRecyclerView.FindViewHolderForAdapterPosition(_swipedPos);

      if (swipedViewHolder == null)
        return false;

      var swipedItemView      = swipedViewHolder.ItemView;
      var conteinerGlobalRect  = new Android.Graphics.Rect();
      swipedItemView.GetGlobalVisibleRect(conteinerGlobalRect);

      if (e.Action == MotionEventActions.Down || e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Move)
      {
        // Only the vertical band is checked, so any X within the open row's height counts as
        // inside.
        bool isTouchInside = conteinerGlobalRect.Top < touchPoint.Y & conteinerGlobalRect.Bottom > touchPoint.Y;
        
        if (isTouchInside)
          _gestureDetector.OnTouchEvent(e);
        else
        {
          TryAddToQueue(_swipedPos);
          _swipedPos = -1;
          RecoverSwipedItem();
        }
      }

      return false;
    }

    /// <summary>
    /// Synchronized locks on this instance for the whole method.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private void RecoverSwipedItem()
    {
      while (_recoverQueue.Any())
      {
        var pos = _recoverQueue.Dequeue();
        
        // Skips negative entries, which stand for no open row and can be queued by TryAddToQueue.
        if (pos > -1)
          ParentRecyclerView.GetAdapter().NotifyItemChanged(pos);
      }
    }

    private void DrawButtons(Canvas c, View itemView, List<UnderlayButton> buffer, int pos, float dX)
    {
      float right = itemView.Right;
      // Splits the revealed width evenly, e.g. dX -200 with 2 buttons gives 100 each; buttons are
      // laid out right to left, so the first in the list sits at the row's right edge.
      var dButtonWidth = -1 * dX / buffer.Count;

      foreach (var button in buffer)
      {
        float left = right - dButtonWidth;
        button.OnDraw(c, new RectF(left, itemView.Top, right, itemView.Bottom), pos);
        right = left;
      }
    }

    private void AttachSwipe()
    {
      new ItemTouchHelper(this).AttachToRecyclerView(ParentRecyclerView);
    }

    private void TryAddToQueue(int pos)
    {
      if (!_recoverQueue.Contains(pos))
        _recoverQueue.Enqueue(pos);
    }

    private void ResetBuffers(bool force = false)
    {
      // Runs when forced or when the adapter is empty; the threshold returns to its starting
      // value.
      if (force || ParentRecyclerView.GetAdapter().ItemCount == 0)
      {
        _buttons?.Clear();
        _buttonsBuffer?.Clear();
        _recoverQueue?.Clear();
        _swipeThreshold = 0.5f;
        _swipedPos = -1;
      }
    }
  }
}
