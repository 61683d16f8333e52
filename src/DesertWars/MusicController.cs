/*
 * Plays menu and battle music by fading AudioSources in and out with DOTween, tracking one current
 * source and one tween. On start and on every active-scene change, the pending tween is killed.
 * Menu music then fades in if the menu source is disabled and the new scene is "Main".
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DesertWars
{
    public partial class MusicController : MonoBehaviour
    {
        [SerializeField] private AudioSource _menuMusic;
        [SerializeField] private AudioSource[] _battleMusic;
        private AudioSource currentMusic;
        private Tweener _tweener;

        private void Start()
        {
            SceneManager.activeSceneChanged += SceneManagerOnActiveSceneChanged;
            SceneManagerOnActiveSceneChanged(SceneManager.GetActiveScene(), SceneManager.GetActiveScene());
        }

        private void SceneManagerOnActiveSceneChanged(Scene previousScene, Scene scene)
        {
            KillTweener();
            if (!_menuMusic.enabled)
            {
                if (scene.name == "Main")
                {
                    PlayMenuMusic();
                }
            }
        }

        public void PlayMenuMusic()
        {
            // Music already current keeps playing: its pending fade is killed so no fade-out
            // ends it under the new fade-in.
            if (currentMusic == _menuMusic) KillTweener(); else StopMusic();

            currentMusic = _menuMusic;
            currentMusic.enabled = true;
            _tweener = currentMusic.DOFade(1, 1);
        }
        
        public void PlayRandomBattleMusic()
        {
            // Random.Range with ints excludes the maximum, so any index of _battleMusic can be
            // picked.
            var music = _battleMusic[Random.Range(0, _battleMusic.Length)];
            if (currentMusic == music) KillTweener(); else StopMusic();

            currentMusic = music;
            currentMusic.enabled = true;
            _tweener = currentMusic.DOFade(1, 1);
        }

        public void StopMusic()
        {      
            // The source is captured locally, so the completion disables the source that was faded
            // even if currentMusic changes during the fade.
            var music = currentMusic;
            _tweener = music.DOFade(0, 1).OnComplete(() =>
            {
                music.enabled = false;
            });
        }
        
        void KillTweener ()
        {
            if(_tweener != null)
            {
                // Kill(false) stops the tween without completing it, so a fade-out's OnComplete
                // does not run and the source stays enabled.
                _tweener.Kill(false);
                _tweener = null;
            }
        }
    }
}
