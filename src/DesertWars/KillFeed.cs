using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    // The HUD's kill feed: the latest kills, newest on top, each line the killer's and the victim's car icons on the colour
    // of the killer's side. A line goes after a few seconds; a kill with every line in use takes the oldest one.
    public class KillFeed : MonoBehaviour
    {
        [Serializable]
        public class Line
        {
            public GameObject Root;
            public Image Background;
            public Image Killer;
            public Image Victim;
            [NonSerialized] public float TimeLeft;
        }

        [SerializeField] private Line[] _lines;
        [SerializeField] private Color _allyColor = Color.blue;
        [SerializeField] private Color _enemyColor = Color.red;
        [SerializeField] private float _showTime = 5f;

        public void OnKill(bool isAlly, Sprite killer, Sprite victim)
        {
            var line = _lines.OrderBy(l => l.Root.activeSelf ? l.TimeLeft : -1f).First();
            line.Background.color = isAlly ? _allyColor : _enemyColor;
            line.Killer.sprite = killer;
            line.Victim.sprite = victim;
            line.TimeLeft = _showTime;
            line.Root.transform.SetAsFirstSibling();
            line.Root.SetActive(true);
        }

        public void ClearFeed()
        {
            foreach (var line in _lines)
            {
                line.Root.SetActive(false);
            }
        }

        private void Update()
        {
            foreach (var line in _lines.Where(l => l.Root.activeSelf))
            {
                line.TimeLeft -= Time.deltaTime;
                if (line.TimeLeft <= 0f)
                {
                    line.Root.SetActive(false);
                }
            }
        }
    }
}
