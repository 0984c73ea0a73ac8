/*
 * Code-behind for the MvvmCross view of MfaAuthenticatorsViewModel. It lets the user reorder
 * authenticators by drag and drop, tracks which list items lie near the visible area, and steers
 * scrolling around push notifications, new credentials and reset states. Scroll, resize,
 * load-completed messages and the end of a drag all lead to UpdateVisibleAndNonVisibleItems, which
 * splits the items by vertical position and hands both groups to the view model. Dragging runs
 * PreviewMouseLeftButtonDown, MouseMove, DragEnter and Drop in that order, and these share
 * startPoint, startIndex and Items. Scroll handlers read and clear view-model flags so each
 * pending scroll runs once, while the dialog handlers position dialogs and raise accessibility
 * events.
 */
using MvvmCross;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using PrivoDor.Core.Events;
using PrivoDor.Core.Models;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PrivoDor.CustomControls;
using Control = System.Windows.Controls.Control;
using TextBox = System.Windows.Controls.TextBox;
using System.Windows.Automation.Peers;
using System.Windows.Media;

namespace PrivoDor.Views
{
    [MvxViewFor(typeof(MfaAuthenticatorsViewModel))]
    [MvxContentPresentation(WindowIdentifier = nameof(Core.Constants.MainNavigationView), StackNavigation = false)]
    public partial class MfaAuthenticatorsView
    {
        /// <summary>
        /// Mouse position at the left-button press, relative to the root element; MouseMove
        /// measures the drag distance from it.
        /// </summary>
        private System.Windows.Point startPoint;
        /// <summary>
        /// Replaced by the list's ItemsSource in DragEnter; until then it is an empty collection,
        /// so a Drop without a prior DragEnter finds index -1 and moves nothing.
        /// </summary>
        ObservableCollection<MfaAuthenticatorModel> Items = new ObservableCollection<MfaAuthenticatorModel>();
        /// <summary>
        /// Source position for the reorder; -1 means no drag is pending, and Drop sets it back to
        /// -1 after every accepted drop.
        /// </summary>
        int startIndex = -1;
        bool isscrollchanged = false;
        bool isNewCredAddScroll = false;
        bool isViewUpdated = false;
        private IMvxMessenger _messenger;
        private MvxSubscriptionToken _tokenSubscribe;
        /// <summary>
        /// Counts RequestBringIntoView calls during one push notification and is reset to zero once
        /// no push is in progress.
        /// </summary>
        private int _numberOfTimesScrolled;

        public MfaAuthenticatorsView()
        {
            InitializeComponent();
            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // Subscribing on the main thread lets LoadCompleted touch the list's containers; the
            // token is kept so Unloaded can unsubscribe with it.
            _tokenSubscribe = _messenger.SubscribeOnMainThread<LoadingAuthCompletedMessage>(LoadCompleted);
        }

        private void LoadCompleted(LoadingAuthCompletedMessage obj)
        {
            UpdateVisibleAndNonVisibleItems();
        }

        private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(null);
           
        }
           
        /// <summary>
        /// Walks up the visual tree from current, including current itself, and returns the first
        /// element of type T, or null on reaching the root; this maps the element hit by the mouse
        /// to its ListViewItem.
        /// </summary>
        static private T FindAnchestor<T>(DependencyObject current)
           where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

       

        private void ListView_MouseMove(object sender, MouseEventArgs e)
        {
            var mousePos = e.GetPosition(null);
            var diff = startPoint - mousePos;
            // A drag starts only while the left button is held and the pointer has moved beyond
            // the system minimum drag distance on either axis, so ordinary clicks still select
            // items.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    var listView = sender as ListView;
                    var listViewItem = FindAnchestor<ListViewItem>((DependencyObject)e.OriginalSource);
                    if (listViewItem == null)
                        return;
                    MfaAuthenticatorModel data = (MfaAuthenticatorModel)listView.ItemContainerGenerator.ItemFromContainer(listViewItem);
                    if (data == null)
                        return;
                    // The list's selected index, not the index of the hovered container, becomes
                    // the source position that Drop passes to Items.Move.
                    startIndex = lstView.SelectedIndex;
                    DataObject dragData = new DataObject("MfaAuthenticatorModel", data);
                    // DoDragDrop blocks until the drop completes or is cancelled, so DragEnter and
                    // Drop run inside this call.
                    DragDrop.DoDragDrop(listViewItem, dragData, DragDropEffects.Copy | DragDropEffects.Move);
                }
            }
        }

        private void ListView_DragEnter(object sender, DragEventArgs e)
        {
            
                // The cast requires ItemsSource to be an
                // ObservableCollection<MfaAuthenticatorModel>; any other collection type throws
                // InvalidCastException here.
                Items = (ObservableCollection<MfaAuthenticatorModel>)lstView.ItemsSource;

                // Data in another format, or a drag whose Source is not the handling list, is
                // marked as not droppable.
                if (!e.Data.GetDataPresent("MfaAuthenticatorModel") ||
                   sender != e.Source)
                {
                    e.Effects = DragDropEffects.None;
                }
                
         }


        private void ListView_Drop(object sender, DragEventArgs e)
        {
            int index = -1;
            // Drops that lack the drag format or come from a different source fall through with
            // nothing moved.
            if (e.Data.GetDataPresent("MfaAuthenticatorModel") &&
                sender == e.Source)
            {
                var listView = sender as ListView;
                var listViewItem =
                    FindAnchestor<ListViewItem>((DependencyObject)e.OriginalSource);
                if (listViewItem == null)
                {
                    e.Effects = DragDropEffects.None;
                    return;
                }
                MfaAuthenticatorModel data =
                    (MfaAuthenticatorModel)listView.ItemContainerGenerator.
                    ItemFromContainer(listViewItem);

                e.Effects = DragDropEffects.Move;

                // Move item into observable collection 
                // (this will be automatically reflected to lstView.ItemsSource)
                index = Items.IndexOf(data);
                if (startIndex >= 0 && index >= 0)
                {
                    Items.Move(startIndex, index);
                }
                startIndex = -1;
            }
        }

        private void MvxWpfView_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is MfaAuthenticatorsViewModel mfaAuthenticatorsViewModel)
            {
                mfaAuthenticatorsViewModel.OnViewLoaded();
            }
        }

        /// <summary>
        /// Sorts every list item into a visible or invisible group by its vertical offset, then
        /// lets the view model update OTPs for both groups.
        /// </summary>
        private void UpdateVisibleAndNonVisibleItems()
        {
            List<MfaAuthenticatorModel> InVisibleAuthenticatorModel = new List<MfaAuthenticatorModel>();
            List<MfaAuthenticatorModel> VisibleAuthenticatorModel = new List<MfaAuthenticatorModel>();
            try
            {
                foreach (MfaAuthenticatorModel authItem in lstView.Items)
                {
                    ListViewItem lstViewItem =
                        lstView.ItemContainerGenerator.ContainerFromItem(authItem) as ListViewItem;
                    // Example with MaxHeight 400: an offset of -110 < y <= 500 counts as visible,
                    // and so does exactly 0; offsets of -120 or 520 count as invisible.
                    double individualYPos = authItem.CalculateAbsoluteVerticalOffSet(lstViewItem);
                    if ((individualYPos > 0 && individualYPos <= (lstView.MaxHeight + 100)) || (individualYPos < 0 && individualYPos > -110))
                    {
                        VisibleAuthenticatorModel.Add(authItem);
                    }
                    else if (individualYPos == 0)
                        VisibleAuthenticatorModel.Add(authItem);
                    else
                    {
                        InVisibleAuthenticatorModel.Add(authItem);
                    }
                }
                // The view model receives the same list objects that the finally block empties
                // right afterwards, so it has to use or copy their contents during this call.
                if (DataContext is MfaAuthenticatorsViewModel mfaAuthenticatorsViewModel)
                    mfaAuthenticatorsViewModel
                        .UpdateOtpForVisibleItems(VisibleAuthenticatorModel, InVisibleAuthenticatorModel);
            }
            catch (Exception e)
            {
            }
            finally
            {
                VisibleAuthenticatorModel.Clear();
                VisibleAuthenticatorModel = null;
                InVisibleAuthenticatorModel.Clear();
                InVisibleAuthenticatorModel = null;
            }
        }

        /// <summary>
        /// Notifies the view model that the view is closing and drops the load-completed
        /// subscription; _messenger is null after this.
        /// </summary>
        private void MvxWpfView_Unloaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is MfaAuthenticatorsViewModel mfaAuthenticatorsViewModel)
            {
                mfaAuthenticatorsViewModel.OnViewClosing();
            }
            _messenger.Unsubscribe<LoadingAuthCompletedMessage>(_tokenSubscribe);
            _tokenSubscribe = null;
            _messenger = null;
        }

        /// <summary>
        /// During a push notification the reset flags are cleared and the selected item is scrolled
        /// into view; after a new credential is added, the last item is scrolled into view.
        /// </summary>
        private void lstView_SelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            if (DataContext is MfaAuthenticatorsViewModel mfaAuthenticatorsViewModel)
            {
                if (mfaAuthenticatorsViewModel.IsPushNotificationProgress)
                {
                    mfaAuthenticatorsViewModel.IsGeneratedAfterHwChangeEvent = false;
                    mfaAuthenticatorsViewModel.Reset = false;
                    lstView.ScrollIntoView(lstView.SelectedItem);
                    isscrollchanged = false;
                }
                if (mfaAuthenticatorsViewModel.IsNewCredAdded)
                {
                    // Checking the count first keeps an empty list from being indexed at -1.
                    if (lstView.Items.Count != 0)
                        lstView.ScrollIntoView(lstView.Items[lstView.Items.Count - 1]);
                }
            }
        }

        private void MvxWpfView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only height changes resize the list. Example: a new height of 600 gives MaxHeight
            // 505 while ClickToRefresh is visible and 548 otherwise; the visibility split is then
            // recomputed for the new size.
            if (e.HeightChanged == true)
            {
                if (ClickToRefresh.Visibility == Visibility.Visible)
                    lstView.MaxHeight = e.NewSize.Height - 95;
                else
                    lstView.MaxHeight = e.NewSize.Height - 52;
                UpdateVisibleAndNonVisibleItems();
            }
        }

        /// <summary>
        /// Runs the scroll work that depends on pending view-model state each time an element asks
        /// to be brought into view.
        /// </summary>
        private void lstView_RequestBringIntoView(object sender,
            RequestBringIntoViewEventArgs e)
        {
            if (DataContext is MfaAuthenticatorsViewModel mfaAuthenticatorsViewModel)
            {
                if (mfaAuthenticatorsViewModel.IsPushNotificationProgress && isscrollchanged == false)
                {
                    mfaAuthenticatorsViewModel.IsGeneratedAfterHwChangeEvent = false;
                    mfaAuthenticatorsViewModel.Reset = false;
                    _numberOfTimesScrolled++;
                    // Only the first call of a push recomputes the visible items; later calls
                    // during the same push only scroll.
                    if (_numberOfTimesScrolled < 2)
                        UpdateVisibleAndNonVisibleItems();
                    if (lstView.SelectedItem != null)
                    {
                        lstView.ScrollIntoView(lstView.SelectedItem);
                        // isViewUpdated lets the full authenticator list be sent to the view model
                        // once per push, copied into a separate list first.
                        if (isViewUpdated == false)
                        {
                            List<MfaAuthenticatorModel> Items = new List<MfaAuthenticatorModel>();
                            foreach (MfaAuthenticatorModel authItem in mfaAuthenticatorsViewModel.MfaAuthenticators)
                            {
                                Items.Add(authItem);
                            }
                            mfaAuthenticatorsViewModel.UpdateOtpForVisibleItemsDuringPushNotification(Items);
                            isViewUpdated = true;
                        }
                    }
                }
                else if (mfaAuthenticatorsViewModel.IsPushNotificationProgress == false)
                {
                    // Once no push is in progress, the per-push state is reset so the next push
                    // starts fresh.
                    isscrollchanged = false;
                    isViewUpdated = false;
                    _numberOfTimesScrolled = 0;
                }
                // Scrolls to the newest item and clears IsNewCredAdded, so this scroll happens
                // once for each added credential.
                if (mfaAuthenticatorsViewModel.IsNewCredAdded && !isNewCredAddScroll)
                {
                    if (lstView.Items.Count != 0)
                        lstView.ScrollIntoView(lstView.Items[lstView.Items.Count - 1]);
                    mfaAuthenticatorsViewModel.IsNewCredAdded = false;
                }
                else if (!mfaAuthenticatorsViewModel.IsNewCredAdded)
                    isNewCredAddScroll = false;
            }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (DataContext is MfaAuthenticatorsViewModel viewModel)
            {
                // Vertical scrolling recomputes visibility, but not while a drag is in progress or
                // a push is in progress; Grid_MouseMove recomputes it after a drag ends.
                if (e.VerticalChange != 0 && 
                    !SingletonDragDropManageInfo.Instance.IsDragOperationInProgress &&
                    !viewModel.IsPushNotificationProgress)
                    UpdateVisibleAndNonVisibleItems();
            }

            // True only when scrolling down reaches the bottom. Example: offset 300, viewport 400
            // and extent 700 give 300 + 400 == 700.
            if (e.VerticalChange > 0 && e.VerticalOffset + e.ViewportHeight == e.ExtentHeight)
            {
                if (DataContext is MfaAuthenticatorsViewModel mfaAuthenticatorsViewModel)
                {
                    if (mfaAuthenticatorsViewModel.IsPushNotificationProgress)
                        return;
                    if (mfaAuthenticatorsViewModel.IsNewCredAdded)
                        return;
                    if (mfaAuthenticatorsViewModel.IsGeneratedAfterHwChangeEvent || mfaAuthenticatorsViewModel.Reset)
                    {
                        // Until every device is in the list, the bottom-of-list handling waits and
                        // the flags stay set for a later scroll.
                        if (lstView.Items.Count != mfaAuthenticatorsViewModel.CountOfTotalDevices)
                            return;
                        lstView.ScrollIntoView(lstView.Items[0]);
                    }
                    if (mfaAuthenticatorsViewModel.Reset)
                    {
                        if (lstView.Items.Count != mfaAuthenticatorsViewModel.CountOfTotalDevices)
                        {
                            for (int i = 0; i <= mfaAuthenticatorsViewModel.CountOfTotalDevices - lstView.Items.Count; i++)
                            {
                                lstView.ScrollIntoView(lstView.Items[0]);
                            }
                            return;
                        }
                        else
                        {
                            lstView.ScrollIntoView(lstView.Items[0]);
                            lstView.ScrollIntoView(lstView.Items[0]);
                        }
                        if (mfaAuthenticatorsViewModel.IsGeneratedAfterHwChangeEvent)
                        {
                            lstView.ScrollIntoView(lstView.Items[0]);
                            mfaAuthenticatorsViewModel.IsGeneratedAfterHwChangeEvent = false;
                            return;
                        }
                        lstView.ScrollIntoView(lstView.Items[0]); 
                    }
                    // Clearing both flags keeps this bottom-of-list handling from repeating on the
                    // next scroll.
                    mfaAuthenticatorsViewModel.IsGeneratedAfterHwChangeEvent = false;
                    mfaAuthenticatorsViewModel.Reset = false;
                }
            }
        }

        /// <summary>
        /// Raises LiveRegionChanged on the dialog, using its existing automation peer or creating
        /// one, so assistive technology can announce the change.
        /// </summary>
        private void DialogServiceWithAction_IsVisibleChanged(object sender,
            DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is DialogServiceWithAction infoDialog)) return;
            AutomationPeer peer = UIElementAutomationPeer.FromElement(infoDialog);
            if (peer == null) peer = UIElementAutomationPeer.CreatePeerForElement(infoDialog);
            peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
        }


        private void DialogServiceWithNoAction_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is DialogServiceWithNoAction infoDialog)) return;
            AutomationPeer peer = UIElementAutomationPeer.FromElement(infoDialog);
            if (peer == null) peer = UIElementAutomationPeer.CreatePeerForElement(infoDialog);
            peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
        }
        /// <summary>
        /// Places the info dialog 62 from the left at the model's stored offset, or 220 higher when
        /// less than 200 of window height remains below that offset. Example with a window height
        /// of 700: an offset of 550 leaves 150, so the top margin is 330; an offset of 300 leaves
        /// 400, so the top margin stays 300.
        /// </summary>
        private void InfoDialogVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                if (!(sender is DialogServiceWithAction infoDialog)) return;
                if (!(DataContext is MfaAuthenticatorsViewModel mfaAuthenticatorsViewModel)) return;
                if (mfaAuthenticatorsViewModel.AuthModelUnderDialogProcess == null) return;

                var height = mfaAuthenticatorsViewModel.AuthModelUnderDialogProcess.VerticalOffsetOfInfoDialogDisplay;
                var heightDifference = SingletonAmOtpAuthPwdToken.Instance.CurrentWindowHeight - height;
                if(heightDifference < 200)
                {
                    infoDialog.Margin = new Thickness(62, (height - 220), 0, 0);

                }
                else
                infoDialog.Margin = new Thickness(62,
                                mfaAuthenticatorsViewModel.AuthModelUnderDialogProcess.VerticalOffsetOfInfoDialogDisplay, 0,
                                0);
            }
        }

        /// <summary>
        /// AFTER DELETE PROCESS
        /// </summary>

        private void DeleteDialogVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Same placement rule as the info dialog, but with a left margin of 32 and a 160
            // upward shift. Example with a window height of 700: an offset of 560 leaves 140, so
            // the top margin is 400.
            if ((bool)e.NewValue)
            {
                if (!(sender is DialogServiceWithAction infoDialog)) return;
                if (!(DataContext is MfaAuthenticatorsViewModel mfaAuthenticatorsViewModel)) return;
                if (mfaAuthenticatorsViewModel.AuthModelUnderDialogProcess == null) return;

                var height = mfaAuthenticatorsViewModel.AuthModelUnderDialogProcess.VerticalOffsetOfDeleteDialogDisplay;
                var heightDifference = SingletonAmOtpAuthPwdToken.Instance.CurrentWindowHeight - height;
                if (heightDifference < 200)
                {
                    infoDialog.Margin = new Thickness(32, (height - 160), 0, 0);

                }
                else
                    infoDialog.Margin = new Thickness(32,
                    mfaAuthenticatorsViewModel.AuthModelUnderDialogProcess.VerticalOffsetOfDeleteDialogDisplay, 0,
                    0);

            }
        }

        /// <summary>
        /// A released button while the drag flag is still set marks the end of a drag: the flag is
        /// cleared and the visibility that ScrollChanged skipped during the drag is recomputed.
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Released && SingletonDragDropManageInfo.Instance.IsDragOperationInProgress)
            {
                SingletonDragDropManageInfo.Instance.IsDragOperationInProgress = false;
                UpdateVisibleAndNonVisibleItems();
            }
        }
    }
}
