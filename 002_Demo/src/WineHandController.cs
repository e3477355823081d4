/*
 * Moves a pair of hands and makes them slap while the pointer is held. Init must run before Enter:
 * it finds the hand and ring-marker children, loads the ring prefabs and records the starting
 * ground point and position. Enter flies the hands in, then starts HandMove, which on each press
 * starts HandRotateLeft and HandRotateRight, and while held drags the hands in x and z and follows
 * ground height in y. Each slap plays an animation, sound, haptic, splash and a ring decal from
 * PaintRing; Exit stops all three coroutines, shrinks the hands and hides the fill.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PaintIn3D;
using UnityEngine;
using UnityEngine.Events;
using MoreMountains.NiceVibrations;

public class WineHandController : MonoBehaviour
{
	Transform leftHand;
	Transform rightHand;
	/// <summary>
	/// HandMove subtracts this from the current ground point on each drag frame to get the height
	/// offset.
	/// </summary>
	Vector3 initDownPoint;
	Vector3 transInitPos;

	public GameObject fx;
	public GameObject fxMilk;

	GameObject lianyiLeft;
	GameObject lianyiRight;
	
	Transform lianyiLeftPos;
	Transform lianyiRightPos;

	/// <summary>
	/// Set after a random 0.5–2.5 s wait; the next drag frame spends it on one comfort tip and
	/// restarts the wait.
	/// </summary>
	bool couldComfort;

	public void Init()
	{
		leftHand = transform.Find("left");
		rightHand = transform.Find("right");
		// Taken while initDownPoint is still zero, so if the ray misses here the height baseline stays
		// at the zero vector.
		initDownPoint = GetDownPoint();

		transInitPos = transform.position;

		lianyiLeft = Resources.Load("lianyiLeft") as GameObject;
		lianyiRight = Resources.Load("lianyiRight") as GameObject;

		lianyiLeftPos = transform.Find("lianyiLeft");
		lianyiRightPos = transform.Find("lianyiRight");
	}

	IEnumerator HandMove()
	{
		// Uses MainManager.MilkInstance when a MainManager exists, otherwise a scene search; the
		// other methods repeat this lookup.
		MilkBathManager manager;

		if (MainManager.Instance != null)
		{
			manager = MainManager.MilkInstance;

		}
		else
		{
			manager = FindObjectOfType<MilkBathManager>();

		}

		Vector3 downPos = Input.mousePosition;

		Vector3 dragOffset = Vector3.zero;

		Vector3 transPos = transform.position;

		// Each bound sits 0.01 beyond its marker, so clamping lets the hands reach just past the
		// markers.
		Vector3 boundUp = manager.boundUp.position+Vector3.forward*0.01f;

		Vector3 boundDown = manager.boundDown.position + Vector3.back * 0.01f;
		Vector3 boundLeft = manager.boundLeft.position+Vector3.left*0.01f;
		Vector3 boundRight = manager.boundRight.position+Vector3.right*0.01f;
		// Dragging waits for a press seen inside this loop, so a button already held when HandMove
		// starts is ignored.
		bool firstDown = false;

		couldComfort = false;
		
		StartCoroutine(Delay(Random.Range(0.5f, 2.5f), delegate
		{

			couldComfort = true;
		}));
		while (true)
		{
			if (Input.GetMouseButtonDown(0))
			{
				downPos = Input.mousePosition;
				transPos = transform.position;
				manager.HideGuide(2f);

				StartCoroutine("HandRotateLeft");
				StartCoroutine("HandRotateRight");

				firstDown = true;

			}

			if (Input.GetMouseButton(0) && firstDown)
			{
				if (!transform.Find("Paint").gameObject.activeSelf)
				{
					transform.Find("Paint").gameObject.SetActive(true);
				}

				// Pixels scale by 0.00035 and then by 750/width or 1334/height: a 1000 px drag on
				// a 750 px wide screen moves x by 0.35.
				dragOffset = (Input.mousePosition - downPos) * 0.001f * 0.35f;

				Vector3 transTargetPos = transPos + new Vector3(dragOffset.x * (750 / (float)Screen.width), 0, dragOffset.y * (1334f / Screen.height));

				// Only the y difference is used, so the hands ride the surface height beneath
				// them.
				Vector3 addPosY = GetDownPoint() - initDownPoint;

				transform.position = new Vector3(Mathf.Clamp(transTargetPos.x, boundLeft.x, boundRight.x), transInitPos.y + addPosY.y, Mathf.Clamp(transTargetPos.z, boundDown.z, boundUp.z));

				manager.CheckStep2Progress();

				if (couldComfort)
				{
					ComfortManager.Instance.GenerateTip();
					couldComfort = false;

					StartCoroutine(Delay(Random.Range(0.5f, 2.5f), delegate
					{

						couldComfort = true;
					}));
				}
			}

			if (Input.GetMouseButtonUp(0))
			{
				StopCoroutine("HandRotateLeft");
				StopCoroutine("HandRotateRight");


			}

			yield return null;
		}
	}
	
	/// <summary>
	/// Each held cycle plays the left animation, waits 0.5 s, then fires a haptic, a slap sound
	/// destroyed after 4 s, a milk or plain splash at fxPos destroyed after 2 s, and a left ring.
	/// </summary>
	IEnumerator HandRotateLeft()
	{
		float time = 0.5f;

		Transform leftFxPos = leftHand.Find("fxPos");
		Transform rightFxPos = rightHand.Find("fxPos");

		while (true)
		{
			if (Input.GetMouseButton(0))
			{
				leftHand.GetComponentInChildren<Animator>().Play("hand", 0, 0);

				yield return new WaitForSeconds(time);

				MMVibrationManager.Haptic(HapticTypes.RigidImpact);

				Destroy(AudioManager.Instance.PlayAudio("slapLeft"), 4);

				GameObject fxobj;

				MilkBathManager manager;

				if (MainManager.Instance != null) manager = MainManager.MilkInstance;
				else manager = FindObjectOfType<MilkBathManager>();

				if (manager.isMilk)
				{
					fxobj = Instantiate(fxMilk);

				}
				else
				{
					fxobj = Instantiate(fx);

				}
				fxobj.transform.position = (leftFxPos.position);
				fxobj.transform.eulerAngles = (leftFxPos.eulerAngles);
				
				Destroy(fxobj, 2f);
				PaintRing(true);
			}

			yield return null;
		}
	}

	/// <summary>
	/// Runs the same cycle for the right hand, but the first cycle after starting waits time/2 =
	/// 0.25 s more, so right hits lag left hits by 0.25 s.
	/// </summary>
	IEnumerator HandRotateRight()
	{
		float time = 0.5f;

		Transform leftFxPos = leftHand.Find("fxPos");
		Transform rightFxPos = rightHand.Find("fxPos");

		bool firstDown = true;
		while (true)
		{
			if (Input.GetMouseButtonDown(0))
			{
				firstDown = true;
			}

			if (Input.GetMouseButton(0))
			{
				if (firstDown)
				{
					firstDown = false;

					yield return new WaitForSeconds(time / 2);
				}

				rightHand.GetComponentInChildren<Animator>().Play("hand", 0, 0);

				yield return new WaitForSeconds(time);

				MMVibrationManager.Haptic(HapticTypes.RigidImpact);

				Destroy(AudioManager.Instance.PlayAudio("slapRight"), 4);
				GameObject fxobj;

				MilkBathManager manager;

				if (MainManager.Instance != null) manager = MainManager.MilkInstance;
				else manager = FindObjectOfType<MilkBathManager>();

				if (manager.isMilk)
				{
					fxobj = Instantiate(fxMilk);

				}
				else
				{
					fxobj = Instantiate(fx);

				}
				fxobj.transform.position = (rightFxPos.position);
				fxobj.transform.eulerAngles = (rightFxPos.eulerAngles);

				Destroy(fxobj, 2f);

				PaintRing(false);
			}

			yield return null;
		}
	}

	/// <summary>
	/// Casts 10 units above the hands, straight down for up to 100 units, against layer 15 only. A
	/// miss returns initDownPoint, which leaves a zero height offset.
	/// </summary>
	Vector3 GetDownPoint()
	{
		Ray ray = new Ray(transform.position + Vector3.up * 10, Vector3.down);

		RaycastHit hit;

		if (Physics.Raycast(ray, out hit, 100, (1 << 15)))
		{
			return hit.point;
		}
		else
		{
			return initDownPoint;
		}
	}

	/// <summary>
	/// From() tweens each hand from the manager's birth position back to its current spot over 1 s;
	/// the follow-up waits for the right hand's tween.
	/// </summary>
	public void Enter()
	{
		MilkBathManager manager;

		if (MainManager.Instance != null) manager = MainManager.MilkInstance;
		else manager = FindObjectOfType<MilkBathManager>();
		leftHand.DOMove(manager.leftBirthPos.position, 1f).From();
		rightHand.DOMove(manager.rightBirthPos.position, 1f).From().OnComplete(delegate
		{
			// The poured ratio is step 2's baseline before HandMove's first pass checks progress.
			manager.SetStartRatioA();

			StartCoroutine("HandMove");

			manager.ShowFillHand();
		});
	}

	public void Exit()
	{
		StopCoroutine("HandMove");
		StopCoroutine("HandRotateLeft");
		StopCoroutine("HandRotateRight");

		leftHand.DOScale(0, 0.5f).SetEase(Ease.InBack);
		rightHand.DOScale(0, 0.5f).SetEase(Ease.InBack);

		MilkBathManager manager;

		if (MainManager.Instance != null) manager = MainManager.MilkInstance;
		else manager = FindObjectOfType<MilkBathManager>();
		manager.HideAllFill();
	}

	/// <summary>
	/// Grows the ring's radius from 0.02 to 0.3 and fades its alpha from 0.5 to 0.1, both linear
	/// over 0.5 s, and destroys the ring when the radius tween ends.
	/// </summary>
	void PaintRing(bool isLeft)
	{
		GameObject lianyi;
		if (isLeft)
		{
			lianyi = Instantiate(lianyiLeft, lianyiLeftPos.position, Quaternion.identity);
		}
		else
		{
			lianyi = Instantiate(lianyiRight, lianyiRightPos.position, Quaternion.identity);
		}
		P3dPaintDecal decal = lianyi.GetComponent<P3dPaintDecal>();
		
		float radius = 0.02f;
		float duration = 0.5f;
		decal.Radius = radius;
		
		// Each call captures its own radius and alpha, so overlapping rings animate independently.
		DOTween.To(() => radius, x => radius = x, 0.3f, duration).OnUpdate(delegate
		{
			decal.Radius = radius;
		}).OnComplete(delegate
		{
			
			Destroy(lianyi);
		}).SetEase(Ease.Linear);
		
		
		
		float alpha = 0.5f;
		
		
		DOTween.To(() => alpha, x => alpha = x, 0.1f, duration).OnUpdate(delegate
		{
			decal.Color = new Color(decal.Color.r, decal.Color.g, decal.Color.b, alpha);
		}).SetEase(Ease.Linear);
		


	}

	IEnumerator Delay(float time, UnityAction action)
	{
		yield return new WaitForSeconds(time);
		
		action();
	}

}
