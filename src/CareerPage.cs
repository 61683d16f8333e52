/*
 * Shows the player's current career step through one reused CareerStepItem, or a no-steps
 * placeholder once the final step is claimed. Injected fields are filled in Awake, and while
 * enabled the page refreshes on every list change from the quests module.
 */
using System.Collections;
using DesertWars;
using LordaraLib.SharedLogic.Modules;
using UnityDI;
using UnityEngine;
using LordaraLib.SharedLogicClient;

public partial class CareerPage : MonoBehaviour, ITabPage
{
	[SerializeField] private GameObject _noSteps;
	[SerializeField] private CareerStepItem _stepPrefab;

	[Inject] private DesertWarsQuestsModule _questModule;
	[Inject] private LordaraLib.SharedLogic.Definitions _definitions;

	private CareerStepDef _currentStepDef;
	private bool _isActive;

	private void Awake()
	{
		ContainerHolder.Container.BuildUp(this);
	}

	private void OnEnable()
	{
		_questModule.OnListChanged.Subscribe(UpdateSteps);
		UpdateSteps();
	}

	private void OnDisable()
	{
		_questModule.OnListChanged.Unsubscribe(UpdateSteps);
	}

	/// <summary>
	/// This parameterless overload is the one passed to Subscribe and Unsubscribe.
	/// </summary>
	private void UpdateSteps()
	{
		UpdateSteps(false);
	}

	private void UpdateSteps(bool removeClaimed = false)
	{
		// The last entry of CareerStepDefs counts as the final step; once it is claimed there is
		// nothing left to show.
		if (_questModule.IsCareerStepClaimed(_definitions.CareerStepDefs[_definitions.CareerStepDefs.Count - 1].Id))
		{
			_noSteps.SetActiveFast(true);
			return;
		}

		_noSteps.SetActiveFast(false);

		_currentStepDef = _definitions.CareerStepDefDict[_questModule.GetCurrentCareerStepId()];

		_stepPrefab.Init(this, _currentStepDef);
		_stepPrefab.UpdateItem();
	}

	[ContextMenu("OnStepComplete")]
	public void OnStepComplete()
	{
		// Refresh must come first: Init hides the new-step marker, so showing it earlier would be
		// undone.
		UpdateSteps();
		OnTransitionFinished();
	}

	private IEnumerator DoUpdateSteps()
	{
		yield return new WaitForSeconds(2.5f);
		UpdateSteps(true);
	}

	private void OnTransitionFinished()
	{
		_stepPrefab.OnTransitionFinished();
	}

	public void SetActive(bool isActive)
	{
		_isActive = isActive;

		if (isActive)
		{
			_stepPrefab.UpdateItem();
		}
		else
		{
			_stepPrefab.HideParticles();
		}
	}

	public void StopAnimations()
	{

	}
}
