using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace DbView
{
   /// <summary>
   /// Control a group of panels formated as tabs in a ToolStrip panel
   /// </summary>
   public class TabCollection : ITabObserver
   {
      private ToolStrip m_Parent;
      private List<ToolStripItem> m_Tabs = new List<ToolStripItem>();
      private ITabObserver m_Observer;
      private Image m_CloseActive; // small red X in box for active button
      private Image m_CloseInActive; // small red X in box for inactive button

      private Visibility m_Visibility;
      private ContextMenu menuGridButtons;
      private MenuItem miCloseThis, miCloseAllButThis, miMoveToStart, miMoveToEnd;
      private ToolStripItem m_ActiveBtn;

      private MouseButtons m_LastPress;
      private int m_buttonHitX;
      ToolStripItem m_UnderPopup;

      private bool m_bObserve = false;

      public TabCollection(ToolStrip parent)
      {
         m_Parent = parent;
         ConfigureTabContextMenu();

         // Installs this instance as the default observer; must run before any tab is added.
         SetObserver(null);
         SetVisible();
      }
      private void ConfigureTabContextMenu()
      {
         menuGridButtons = new ContextMenu();
         miCloseThis = new MenuItem("Close", new EventHandler(miCloseThis_Click));
         miCloseAllButThis = new MenuItem("Close all but This", new EventHandler(miCloseAllButThis_Click));
         miMoveToStart = new MenuItem("Move to start", new EventHandler(miMoveToStart_Click));
         miMoveToEnd = new MenuItem("Move to end", new EventHandler(miMoveToEnd_Click));

         menuGridButtons.MenuItems.Add(miCloseThis);
         menuGridButtons.MenuItems.Add(miCloseAllButThis);
         menuGridButtons.MenuItems.Add(miMoveToStart);
         menuGridButtons.MenuItems.Add(miMoveToEnd);
      }
      /// <summary>
      /// provide images for close buttons
      /// </summary>
      public void SetTabCloseImages(Image closeActive, Image closeInActive)
      {
         m_CloseActive = closeActive; m_CloseInActive = closeInActive;
      }
      public void SetTabCloseImage(Image close)
      {
         SetTabCloseImages(close, close);
      }
      /// <summary>
      /// tell tab collection who the external observer is
      /// </summary>
      public void SetObserver(ITabObserver observer)
      {
         // A null observer falls back to this, whose callbacks log only and allow every leave and
         // remove.
         m_Observer = observer == null ? this : observer;
      }
      /// <summary>
      /// tell when we make the parent visible - always, never, many (tabs), one (tab)
      /// </summary>
      public void SetVisibilityMode(Visibility vs)
      {
         m_Visibility = vs;
         SetVisible();
      }
      /// <summary>
      /// current active tab
      /// </summary>
      public ToolStripItem ActiveTab
      {
         get { return m_ActiveBtn; }
      }
      /// <summary>
      /// we have added a new tab
      /// </summary>
      public void TabAdded(string tag, object userData)
      {
         if (m_bObserve) System.Console.WriteLine("TabAdded {0}", tag);
      }
      /// <summary>
      /// we have selected another tab
      /// </summary>
      public void TabActivated(string tag, object userData, object prevUserData)
      {
         if (m_bObserve) System.Console.WriteLine("TabActivated {0}", tag);
      }
      /// <summary>
      /// we are asked if we can leave the given tab
      /// </summary>
      public bool IsTabOkToLeave(string tag, object userData)
      {
         return true;
      }
      /// <summary>
      /// we are asked if we can remove tab
      /// </summary>
      public bool IsTabOkToRemove(string tag, object userData)
      {
         return true;
      }
      /// <summary>
      /// we have removed a tab
      /// </summary>
      public void TabRemoved(string tag, object userData, bool IsActive)
      {
         if (m_bObserve) System.Console.WriteLine("TabRemoved {0}", tag);
      }
      public void TabMoved(string tag, object userData, Int32 oldIndex, Int32 newIndex)
      {

         if (m_bObserve) System.Console.WriteLine("TabMoved {0} from {1} to {2}", tag, oldIndex, newIndex);
      }
      /// <summary>
      /// add a new tab and display it
      /// </summary>
      public void AddTab(string tag, string text, object userData, bool select)
      {
         tag = CheckAdjustTag(tag);
         ToolStripItem btn = makeNewLabel(tag, text);
         btn.Tag = userData;
         m_Parent.Items.Add(btn);
         m_Tabs.Add(btn);
         SetVisible();
         if (select) SetActive(btn);
         m_Observer.TabAdded(btn.Name, userData);
      }
      /// <summary>
      /// add a new tab after the selected one, and then display it
      /// </summary>
      public void InsertTabAfterSelected(string tag, string text, object userData, bool select)
      {
         // With no active tab IndexOf returns -1, so the new tab goes to position 0 in both lists.
         Int32 pos = m_Tabs.IndexOf(m_ActiveBtn);
         tag = CheckAdjustTag(tag);
         ToolStripItem btn = makeNewLabel(tag, text);
         btn.Tag = userData;
         // Assumes the ToolStrip holds only tabs, so its item index matches the m_Tabs index.
         m_Parent.Items.Insert(pos+1,btn);
         m_Tabs.Insert(pos+1, btn);
         SetVisible();
         if (select) SetActive(btn);
         m_Observer.TabAdded(btn.Name, userData);
      }

      /// <summary>
      /// remove the given tab, keep a reasonable new tab active
      /// </summary>
      /// <param name="newActive">if !null then set after remove</param>
      public void RemoveTab(ToolStripItem btn, ToolStripItem newActive)
      {
         // The observer can veto; when it refuses, nothing changes.
         if (!m_Observer.IsTabOkToRemove(btn.Name, btn.Tag))
            return;
         bool bIsActive = m_ActiveBtn == btn;
         // The old index is kept only for the active tab, to pick a neighbour after removal.
         Int32 ndx = bIsActive ? m_Tabs.IndexOf(btn) : -1;
         m_Tabs.Remove(btn);
         m_Parent.Items.Remove(btn);
         // this may be referenced in the m_Observer call, so hang on to tag
         string tag = btn.Name;
         object userData = btn.Tag;
         btn.Tag = null; // in case m_Observer still uses it
         btn.Dispose(); // we are done with btn
         // Passes btn.Name after Dispose; the saved userData is passed because Tag was cleared
         // above.
         m_Observer.TabRemoved(btn.Name, userData, bIsActive);
         SetVisible();
         if (bIsActive)
         {
            if (m_Tabs.Count > 0)
            {
               if (newActive != null && m_Tabs.IndexOf(newActive) != -1)
                  SetActive(newActive);
               else
               {
                  // m_ActiveBtn is removed, keep selection with the same ndx
                  if (ndx >= m_Tabs.Count)
                     ndx--;
                  SetActive(m_Tabs[ndx]);
               }
            }
         }
      }
      public void RemoveTab(ToolStripItem btn)
      {
         RemoveTab(btn, null);
      }
      public ToolStripItem FindUserData(object tgtUserData)
      {
         foreach (ToolStripItem tab in m_Tabs)
         {
            if (tab.Tag == tgtUserData) return tab;
         }
         return null;
      }
      /// <summary>
      /// make sure the new tag has unique name for this collection
      /// </summary>
      private string CheckAdjustTag(string tag)
      {
         // A suffixed name may be taken too, as "a:1" is when a third "a" is added, so the
         // number rises until the name is free.
         int cnt = 0;
         foreach (ToolStripItem tab in m_Tabs)
         {
            if (tab.Name == tag)
               cnt++;
         }
         string name = tag;
         while (m_Tabs.Exists(tab => tab.Name == name))
            name = String.Format("{0}:{1}", tag, cnt++);
         return name;
      }

      /// <summary>
      /// Make a new custom button
      /// </summary>
      private ToolStripItem makeNewLabel(string tag, string text)
      {
         ToolStripButton btn = new ToolStripButton(text);
         btn.Name = tag;
            btn.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            int[] ma = getMarginInfo();
            btn.Margin = new Padding(ma[0], ma[1], ma[2], ma[3]);
            btn.BackColor = SystemColors.Control;
            btn.Image = m_CloseInActive;
            btn.ImageTransparentColor = Color.Magenta;
            btn.TextImageRelation = TextImageRelation.TextBeforeImage;
         btn.Click += new EventHandler(Button_Click);
         btn.MouseDown += new MouseEventHandler(Button_MouseDown);
         return btn;
      }
      private int[] getMarginInfo()
      {
         int[] ret = new int[4];
         // System render mode uses zero margins; other modes use 1,1,1,0 (left, top, right,
         // bottom).
         if (m_Parent.RenderMode != ToolStripRenderMode.System)
         {
            ret[0] = ret[1] = ret[2] = ret[3] = 1; // dumb way to set all at once?
            ret[3] = 0;
         }
         return ret;
      }
      public void SetActive(ToolStripItem tgtBtn)
      {
         foreach (ToolStripItem btn in m_Tabs)
         {
            SetStyle(btn, btn == tgtBtn ? LabelStyle.active : LabelStyle.inactive);
         }
         // Styles are reapplied every time, but the observer hears only of a real change of tab.
         if (m_ActiveBtn != tgtBtn)
         {
            object prevUserData = (m_ActiveBtn == null) ? null : m_ActiveBtn.Tag;
            m_ActiveBtn = tgtBtn;
            m_Observer.TabActivated(tgtBtn.Name, tgtBtn.Tag, prevUserData);
         }
      }
      public enum Direction { none, forward, back }
      public void NavigateTabs(Direction dir)
      {
         // With no active tab found, every index stays 0, so the first tab is selected; an empty
         // list throws on m_Tabs[0].
         Int32 activeNdx = 0;
         Int32 propNdx = 0;
         Int32 prevNdx = 0;
         Int32 nextNdx = 0;
         for (Int32 ndx = 0; ndx < m_Tabs.Count; ndx++)
         {
            ToolStripItem btn = m_Tabs[ndx];
            if (btn == m_ActiveBtn)
            {
               activeNdx = ndx;
               // Wraps around: back from the first tab goes to the last, forward from the last
               // goes to the first.
               prevNdx = (ndx == 0) ? m_Tabs.Count - 1 : ndx - 1;
               nextNdx = (ndx == m_Tabs.Count - 1) ? 0 : ndx + 1;
            }
         }
         switch (dir)
         {
            case Direction.back: propNdx = prevNdx; break;
            case Direction.forward: propNdx = nextNdx; break;
            default: propNdx = activeNdx; break;
         }
         activeNdx = propNdx;
         SetActive(m_Tabs[activeNdx]);
      }
      private enum LabelStyle { inactive, active };
      private void SetStyle(ToolStripItem btn, LabelStyle style)
      {
         int bottomPad = 0;
         if (m_Parent.RenderMode == ToolStripRenderMode.System)
         {
            switch (style)
            {
               case LabelStyle.inactive:
                  btn.BackColor = SystemColors.InactiveCaption;
                  btn.ForeColor = SystemColors.InactiveCaptionText;
                  btn.Image = m_CloseInActive;
                  bottomPad = 1;
                  break;
               case LabelStyle.active:
                  btn.BackColor = SystemColors.ActiveCaption;
                  btn.ForeColor = SystemColors.ActiveCaptionText;
                  btn.Image = m_CloseActive;
                  bottomPad = 0;
                  break;
            }
         }
         else
         {
            switch (style)
            {
               case LabelStyle.inactive:
                  btn.ForeColor = SystemColors.ControlText;
                  btn.BackColor = SystemColors.Control;
                  btn.ForeColor = Color.Gray;
                  btn.BackColor = Color.Black;
                  btn.Image = m_CloseInActive;
                  bottomPad = 2;
                  break;
               case LabelStyle.active:
                   btn.ForeColor = SystemColors.ControlText;
                   if (m_CloseActive == m_CloseInActive)
                   {
                       // For some reason, documents tools do not (selected) but databse ones do (not selected)
                       // So just went with consitent behavior:
                       btn.BackColor = SystemColors.Info;
                   }
                   else
                   {
                       btn.BackColor = SystemColors.Info;
                   }
                   btn.Image = m_CloseActive;
                   bottomPad = 0;
                  break;
            }
         }
         int[]ma = getMarginInfo();
         // The bottom margin grows by bottomPad so inactive tabs sit lower than the active one.
         btn.Margin = new Padding(ma[0], ma[1], ma[2], ma[3] + bottomPad);
      }

      public enum Visibility { always, never, one, many, oneAtLevel };
      private void SetVisible()
      {
         int count = m_Tabs.Count;
         bool visible =
            (m_Visibility == Visibility.always) ? true :
            (m_Visibility == Visibility.never) ? false :
            (m_Visibility == Visibility.one) ? count > 0 :
            (m_Visibility == Visibility.oneAtLevel) ? count > 0 :
            (m_Visibility == Visibility.many) ? count > 1 : true;
         m_Parent.Visible = visible;
      }

      /// <summary>
      /// Move a tab's position to the new location.  Use -1, to move to end
      /// </summary>
      private int MoveTo(ToolStripItem btn, int newPos)
      {
         Int32 oldPos = -1;
         // The position is read from the ToolStrip items, while newPos indexes both lists.
         for (int ii = 0; ii < m_Parent.Items.Count; ii++)
         {
            if (m_Parent.Items[ii] == btn)
            {
               oldPos = ii;
            }
         }
         // Compared before -1 is converted, then again after, so moving the last tab to the end
         // does nothing.
         if (oldPos == newPos)
            return oldPos;
         if (newPos == -1)
            newPos = m_Tabs.Count - 1;
         if (oldPos == newPos)
            return newPos;

         m_Parent.Items.Remove(btn);
         m_Parent.Items.Insert(newPos, btn);

         m_Tabs.Remove(btn);
         m_Tabs.Insert(newPos, btn);

         m_Observer.TabMoved(btn.Name, btn.Tag, oldPos, newPos);
         // Returns the old position even though a move happened.
         return oldPos;
      }
      private int MoveToEnd(ToolStripItem btn)
      {
         return MoveTo(btn, -1);
      }

      #region responders
      private void Button_MouseDown(object sender, MouseEventArgs e)
      {
         // The X within the item comes from the pointer: the event's X is within the item on .NET
         // but within the strip under Mono.
         Int32 x = m_Parent.PointToClient(Control.MousePosition).X - (sender as ToolStripItem).Bounds.Left;
         if (e.Button == MouseButtons.Left)
         {
            m_buttonHitX = x;
         }
         else if (e.Button == MouseButtons.Right)
         {
            Int32 left = (sender as ToolStripItem).Bounds.Left;
            m_UnderPopup = sender as ToolStripItem;
            // The menu is placed relative to the parent strip, so the item's left edge is added to
            // the item-relative X.
            menuGridButtons.Show(m_Parent, new Point(left + x, e.Y));
         }
         // Click has no button information, so the pressing button is remembered for Button_Click.
         m_LastPress = e.Button;
      }
      private void Button_Click(object sender, EventArgs e)
      {
         if (m_LastPress == MouseButtons.Left)
         {
            ToolStripButton btn = sender as ToolStripButton;
            // A left click within 16 pixels of the right content edge counts as the close box,
            // which sits after the text.
            bool inCloseBox = btn.ContentRectangle.Right - m_buttonHitX < 16;
            if (btn.Image == null) inCloseBox = false;

            if (inCloseBox)
            {
               RemoveTab(btn);
            }
            else
            {
               // Leaving the current tab needs the observer's consent; if it refuses, the click
               // does nothing.
               if (m_ActiveBtn != null && !m_Observer.IsTabOkToLeave(m_ActiveBtn.Name, m_ActiveBtn.Tag))
               {
                  return;
               }
               SetActive(btn);
               if (btn.IsOnOverflow)
               {
                  // A tab chosen from the overflow menu is moved to the front so it shows on the
                  // strip.
                  MoveTo(btn, 0);
               }
            }
         }
      }
      #endregion

      #region Menu items
      private void miCloseAllButThis_Click(object sender, EventArgs e)
      {
         List<ToolStripItem> keeper = new List<ToolStripItem>();
         foreach (ToolStripItem btn in m_Tabs)
         {
            // Tabs are pre-checked here, and RemoveTab asks the observer again for each one.
            if (btn != m_UnderPopup && m_Observer.IsTabOkToRemove(btn.Name, btn.Tag))
            {
               keeper.Add(btn);
            }
         }
         Int32 pos = keeper.Count;
         // Removes from the end backwards; the active tab may change on each removal before the
         // kept tab is finally selected.
         while (pos-- > 0)
         {
            ToolStripItem btn = keeper[pos];
            keeper.Remove(btn);
            RemoveTab(btn);
         }
         SetActive(m_UnderPopup);
      }

      private void miCloseThis_Click(object sender, EventArgs e)
      {
         ToolStripItem btn = m_UnderPopup;
         RemoveTab(btn);
      }

      private void miMoveToEnd_Click(object sender, EventArgs e)
      {
         ToolStripItem btn = m_UnderPopup;
         MoveToEnd(btn);
      }
      private void miMoveToStart_Click(object sender, EventArgs e)
      {
         ToolStripItem btn = m_UnderPopup;
         MoveToStart(btn);
      }
      public void MoveToStart(ToolStripItem btn)
      {
         MoveTo(btn, 0);
      }
      #endregion Menu items
   }
}
