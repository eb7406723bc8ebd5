/*
 * Shows the default team in a panel so the player can pick an axie for a Dojo challenge or a Spar.
 * InitPanel builds one node per axie and marks as occupied any axie that is the trainer of a
 * pending gym session with no end date. A node's choice comes back through SelectAxie, which hides
 * the panel and starts the solo challenge or spar for the current mode.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using TMPro;
using DarkTonic.MasterAudio;

public class DojoAxieSelectController : MonoBehaviour
{
    /// <summary>
    /// The two accepted mode values. Any other value is treated as Dojo.
    /// </summary>
    public const string ModeDojo = "Dojo";
    public const string ModeSpar = "Spar";

    public GameObject mainPanel;
    public AxieLobbyController axieLobbyController;

    public string mode = ModeDojo;
    public DojoAxieSelectNodeController[] dojoAxieSelectNodeControllers;
    public GameObject axieListContentRoot;
    public GameObject dojoAxieSelectNodePrefab;

    public void DisplayPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        mainPanel.SetActive(true);
    }

    public void ClosePanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        HidePanel();
    }

    public void HidePanel()
    {
        mainPanel.SetActive(false);
    }

    /// <summary>
    /// Only removes the existing nodes. The list is built by InitPanel.
    /// </summary>
    public void InitializeDojoChallenge()
    {
        RemoveAllNodes();
    }

    public void RemoveAllNodes()
    {
        if (dojoAxieSelectNodeControllers != null)
        {
            for (int i = 0; i < dojoAxieSelectNodeControllers.Length; i++)
            {
                Destroy(dojoAxieSelectNodeControllers[i].gameObject);
            }

            dojoAxieSelectNodeControllers = null;
        }
    }

    /// <summary>
    /// Hides the panel before starting the request. Every mode except Spar goes to the Dojo
    /// challenge.
    /// </summary>
    public void SelectAxie(string axieId, InlineBusyTarget busyTarget = null)
    {
        HidePanel();

        if (ModeSpar.Equals(mode))
        {
            axieLobbyController.InitiateSparDojoSolo(axieId, busyTarget);
        }
        else
        {
            axieLobbyController.InitiateChallengeDojoSolo(axieId, busyTarget);
        }
    }

    /// <summary>
    /// Normalizes the input, so null or an unknown string sets Dojo.
    /// </summary>
    public void SetMode(string mode)
    {
        if (ModeSpar.Equals(mode))
        {
            this.mode = ModeSpar;
        }
        else
        {
            this.mode = ModeDojo;
        }
    }

    /// <summary>
    /// Clears the old nodes first. An axie is selectable unless its id appears among the trainers
    /// of gym sessions whose status is "Pending" and whose endDate is 0 or less.
    /// </summary>
    public void InitPanel()
    {
        RemoveAllNodes();

        List<Axie> axieList = AxieSessionHelper.GetDefaultTeamAxies();

        List<GymOwnerSessionObj> gymOwnerSessionList = AxieSessionHelper.GetGymOwnerSessionList();

        List<string> axieIdRented = new List<string>();

        if (gymOwnerSessionList != null)
        {
            foreach (var gymOwnerSession in gymOwnerSessionList)
            {
                if (gymOwnerSession.status.Equals("Pending") && gymOwnerSession.endDate <= 0)
                {
                    axieIdRented.Add(gymOwnerSession.Gym.trainer.id);
                }
            }
        }

        dojoAxieSelectNodeControllers = new DojoAxieSelectNodeController[axieList.Count];

        for (int i = 0; i < axieList.Count; i++)
        {
            Axie axie = axieList[i];

            string axieId = axie.id;

            bool selectable = !axieIdRented.Contains(axieId);

            GameObject newNode = Instantiate(dojoAxieSelectNodePrefab, axieListContentRoot.transform.position, axieListContentRoot.transform.rotation, axieListContentRoot.transform);

            DojoAxieSelectNodeController dojoAxieSelectNodeController = newNode.GetComponent<DojoAxieSelectNodeController>();

            dojoAxieSelectNodeController.SetAxie(this, axie, selectable);

            dojoAxieSelectNodeControllers[i] = dojoAxieSelectNodeController;
        }
    }
}
