/*
 * Routes the on-screen keyboard's Showing event to a callback chosen by whichever registered
 * element last had focus. AddShowingHandler maps an element to its callback and hooks its focus
 * events, which keep lastFocusedElement current. SubscribeToKeyboard attaches to the current
 * view's InputPane. When the keyboard shows, the focused element's callback runs, and the delegate
 * from SetHidingHandler is recorded as the one expected on the next hide.
 */
using System;
using System.Collections.Generic;
using Windows.UI.Xaml;
using Windows.UI.ViewManagement;

namespace pdftron.PDF.Tools
{
    internal partial class KeyboardHelper
    {
        /// <summary>
        /// One callback per element, keyed by the element itself.
        /// </summary>
        Dictionary<UIElement, InputPaneShowingHandler> handlerMap;
        UIElement lastFocusedElement;
        InputPaneHidingHandler hidingHandlerDelegate;
        /// <summary>
        /// Non-null once a Showing callback has run, meaning a Hiding event is still expected.
        /// </summary>
        InputPaneHidingHandler expectingHidingHandlerDelegate;
        /// <summary>
        /// Marks that Hiding should be detached once the expected hide arrives, rather than
        /// immediately.
        /// </summary>
        bool expectedHidingShouldUnsubscribe;
        public KeyboardHelper()
        {
            handlerMap = new Dictionary<UIElement, InputPaneShowingHandler>();
        }
        public void SubscribeToKeyboard(bool subscribe)
        {
            InputPane pane = InputPane.GetForCurrentView();
            if (subscribe)
            {
                pane.Showing += ShowingHandler;
                pane.Hiding += HidingHandler;
            }
            else
            {
                pane.Showing -= ShowingHandler;
                if (expectingHidingHandlerDelegate == null)
                    // Not waiting for another hiding event, remove the handler.
                    pane.Hiding -= HidingHandler;
                else
                    // Otherwise, remember to remove it after the hiding event.
                    expectedHidingShouldUnsubscribe = true;
            }
        }

        /// <summary>
        /// Throws on a second registration, so each element's focus handlers are hooked only once.
        /// </summary>
        public void AddShowingHandler(UIElement element, InputPaneShowingHandler handler)
        {
            if (handlerMap.ContainsKey(element))
            {
                throw new Exception("A handler is already registered!");
            }
            else
            {
                handlerMap.Add(element, handler);
                element.GotFocus += GotFocusHandler;
                element.LostFocus += LostFocusHandler;
            }
        }

        void GotFocusHandler(object sender, RoutedEventArgs e)
        {
            lastFocusedElement = (UIElement)sender;
        }

        void LostFocusHandler(object sender, RoutedEventArgs e)
        {
            // Clears only if the sender is still tracked, so a late LostFocus cannot erase a newer
            // GotFocus.
            if (lastFocusedElement == (UIElement)sender)
                lastFocusedElement = null;
        }

        void ShowingHandler(InputPane sender, InputPaneVisibilityEventArgs e)
        {
            if ((lastFocusedElement != null) && (handlerMap.Count > 0))
            {
                handlerMap[lastFocusedElement](lastFocusedElement, e);
                expectingHidingHandlerDelegate = hidingHandlerDelegate;
            }
        }
        /// <summary>
        /// Takes effect at the next Showing event, where the delegate is copied into
        /// expectingHidingHandlerDelegate.
        /// </summary>
        public void SetHidingHandler(InputPaneHidingHandler handler)
        {
            hidingHandlerDelegate = handler;
        }
        public void RemoveShowingHandler(UIElement element)
        {
            handlerMap.Remove(element);
            element.GotFocus -= GotFocusHandler;
            element.LostFocus -= LostFocusHandler;

            // Stops a later Showing event from looking up an element that is no longer in
            // handlerMap.
            if ((lastFocusedElement != null) && (lastFocusedElement.Equals(element)))
                lastFocusedElement = null;
        }

    }
}
