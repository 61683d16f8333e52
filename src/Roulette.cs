/*
 * Spins a horizontal strip of chest cells that slows to a stop and then glows on a cell. Spin
 * resets speed and position and rotates the cells so the one named for the chest type comes first.
 * Update scrolls the grid, moving the front cell to the back each time the grid travels one cell
 * width, and slows the speed until it stops. Animate then plays the glow and calls the stored
 * callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public partial class Roulette : MonoBehaviour
{
  [SerializeField] private GridLayoutGroup grid;
  [SerializeField] private float baseSpeed;
  [SerializeField] private string[] chestRarities;
  private float speed;
  private int count;
  private Vector3 startingPos;
  private Action _onDone;
  private Animation currentAnimation;

  /// <summary>
  /// chestRarities needs at least four names; type 0 picks index 2 and type 3 picks index 1. If no
  /// child has the picked name, the loop never ends.
  /// </summary>
  public void Spin(ChestType type, Action onDone)
  {
    speed = baseSpeed;
    count = 0;
    grid.transform.localPosition = startingPos;
    _onDone = onDone;

    while (true)
    {
      var child = grid.transform.GetChild(0);
      if (child.name == chestRarities[(2 + (int) type) % 4])
      {
        break;
      }
      child.SetAsLastSibling();
    }
  }

  private void Start()
  {
    startingPos = grid.transform.localPosition;
  }

  private void Update()
  {
    if (speed == 0)
    {
      return;
    }

    grid.transform.localPosition -= Vector3.right * speed * Time.deltaTime;

    if (grid.transform.localPosition.x < startingPos.x - grid.cellSize.x)
    {
      grid.transform.GetChild(0).SetAsLastSibling();
      grid.transform.localPosition += Vector3.right * grid.cellSize.x;

      // Stopping at a wrap leaves the grid exactly aligned to a cell.
      if (speed < 200)
      {
        speed = 0;

        StartCoroutine(Animate());
        return;
      }
    }

    // Frame-rate independent slowdown: speed halves about every 0.66 s. Below 50 it stops wherever
    // it is.
    speed *= Mathf.Exp(-1.046f * Time.deltaTime);
    if (speed < 50)
    {
      speed = 0;

      StartCoroutine(Animate());
      return;
    }
  }

  private IEnumerator Animate()
  {
    currentAnimation = grid.transform.GetChild(1).GetComponent<Animation>();
    currentAnimation.enabled = true;
    currentAnimation.Play("roulette_glow");
    while (currentAnimation.IsPlaying("roulette_glow"))
    {
      yield return null;
    }

    currentAnimation.Stop();
    currentAnimation.enabled = false;
    // Glow alpha is zeroed so the cell does not stay lit after the glow.
    var glowImage = currentAnimation.transform.Find("Glow").GetComponent<Image>();
    var color = glowImage.color;
    color.a = 0;
    glowImage.color = color;

    _onDone();
  }
}
