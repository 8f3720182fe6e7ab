using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Ticker
{
    /// <summary>
    /// On-screen message ticker. AddItem queues a coloured message for a number of seconds (real
    /// time, so pauses do not hold messages); each Ticker component shows the messages that have
    /// not expired, oldest first.
    /// </summary>
    public class Ticker : MonoBehaviour
    {
        private struct Item
        {
            public string Text;
            public float ExpiresAt;
        }

        private static readonly List<Item> _items = new List<Item>();

        [SerializeField] private TextMeshProUGUI _text;

        public static void AddItem(string message, float seconds, Color color)
        {
            RemoveExpired();
            _items.Add(new Item
            {
                Text = "<color=#" + ColorUtility.ToHtmlStringRGB(color) + ">" + message + "</color>",
                ExpiresAt = Time.realtimeSinceStartup + seconds
            });
        }

        private static void RemoveExpired()
        {
            _items.RemoveAll(item => item.ExpiresAt <= Time.realtimeSinceStartup);
        }

        private void Update()
        {
            RemoveExpired();
            _text.text = string.Join("\n", _items.ConvertAll(item => item.Text));
        }
    }
}
