/*
 * Provides an attached boolean property for list-type controls. Setting it true on a Selector
 * hooks selection changes and focus to a handler that shows the selected rules element in the
 * builder's info viewer, and setting it false unhooks both. The handler gets the builder from the
 * selector's DataContext, which must be a property wrapper, and the element from its SelectedItem,
 * which must be an element wrapper. It does nothing when either is missing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using D20RulesEngine;

namespace RulesEngineCommon
{
	/// <summary>
	/// Various application-specific UI helpers.
	/// </summary>
	public static class DDIUIHelpers
	{
		public static readonly DependencyProperty TrackInInfoPanelProperty =
		DependencyProperty.RegisterAttached("TrackInInfoPanel", typeof(bool), typeof(DDIUIHelpers),
		new UIPropertyMetadata(false, new PropertyChangedCallback(TrackInInfoPanelChanged)));

		public static bool GetTrackInInfoPanel(DependencyObject obj)
		{
			return (bool)obj.GetValue(TrackInInfoPanelProperty);
		}

		public static void SetTrackInInfoPanel(DependencyObject obj, bool value)
		{
			obj.SetValue(TrackInInfoPanelProperty, value);
		}

		/// <summary>
		/// The sender is expected to be a Selector, because only Selector exposes SelectionChanged.
		/// </summary>
		private static void TrackInInfoPanelChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			Selector selector = sender as Selector;
			bool value = (bool)e.NewValue;
			if (value)
			{
				selector.SelectionChanged += new SelectionChangedEventHandler(UpdateInfoViewer);
				selector.GotFocus += new RoutedEventHandler(UpdateInfoViewer);
			}
			else
			{
				// A fresh delegate for the same static method compares equal to the one added, so
				// this removes the earlier subscription.
				selector.SelectionChanged -= new SelectionChangedEventHandler(UpdateInfoViewer);
				selector.GotFocus -= new RoutedEventHandler(UpdateInfoViewer);
			}
		}

		/// <summary>
		/// Something in the UI has changed that should cause the info viewer to get updated.
		/// </summary>
		private static unsafe void UpdateInfoViewer(object sender, RoutedEventArgs e)
		{
			Selector selector = sender as Selector;
			IRulesEnginePropertyWrapper element = selector.DataContext as IRulesEnginePropertyWrapper;
			IRulesElementWrapper item = selector.SelectedItem as IRulesElementWrapper;
			// Nothing is shown while the wrapper has SuspendDirty set or while no item is
			// selected.
			if (element != null && !element.SuspendDirty && item != null)
			{
				// InfoViewer is called with the main element first. ConcatViewer follows only when
				// the item supplies an extra element.
				element.Builder.InfoViewer (item.Element);

				if (item.ExtraInfoElement != null)
				{
					element.Builder.ConcatViewer (item.ExtraInfoElement);
				}
			}
		}
	}
}
