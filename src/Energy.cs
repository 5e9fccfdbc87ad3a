/*
 * Drives an energy meter made of a fill image, a games count, a countdown text, a tinted disk that
 * moves up and narrows like a slice through a circle as the fill rises, and particle effects under
 * particleParent that differ by energy type. Start subscribes to two events of the shared
 * EnergyComponent and runs one handler at once. EnergyArrivedHandler copies the component's state
 * into fields and calls SetEnegry, which starts the second-by-second Filling countdown unless the
 * games are full. EnergyRefillHandler instead plays FastFilling up to full. fillRoutine holds
 * whichever fill coroutine is running, so both handlers stop it before starting another.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class Energy : MonoBehaviour {

	[SerializeField]
	private GameObject uiCanvas;
	[SerializeField]
	private TextMeshProUGUI energyLeft;
	[SerializeField]
	private TextMeshProUGUI timer;
    [SerializeField]
	private Image energyFill;
	[SerializeField]
	private GameObject energyDisk,
	particleParent;
	/// <summary>
	/// The disk's y position is fillAmount times this height, so with the default 195 a fill of 0.5
	/// puts the disk at 97.5.
	/// </summary>
	[SerializeField]
	private float diskTopPosition = 195f;
	/// <summary>
	/// Read in Start before any handler moves the disk. ResetEnergyDisk restores these values, and
	/// the rising particles scale their x range against the start width.
	/// </summary>
	private Vector2 diskStartSize = Vector2.zero;
	private Vector2 diskStartPosition = Vector2.zero;
	[SerializeField]
	private GameObject particleSystemEnergyYellow,
	particleSystemEnergyGreen,
	particleSystemEnergyBlue,
	particleSystemEnergyPurple,
	particleSystemEnergyInfinite,
	particleHolderPrefab;
	[SerializeField]
	private float 	spawnDelayOne,
	spawnDelayTwo,
	particleYOffset;
	/// <summary>
	/// Fill sprites are indexed by type in the order yellow, green, blue, purple, infinite, so five
	/// entries are needed.
	/// </summary>
	[SerializeField]
	private Sprite[] energies;

    private EnergyComponent energyComponent;
    private EnergyType type;
    private int gamesRemaining;
    private int maxGames;
    /// <summary>
    /// Holds the time one game takes to refill and the moment the current one completes, in
    /// milliseconds, as the divisions by 1000 in Filling show.
    /// </summary>
    private double fillOneTime;
    private double timerEnd;

    /// <summary>
    /// Holds the last started Filling or FastFilling, so a new event can stop it before the fill
    /// changes.
    /// </summary>
    private Coroutine fillRoutine;

    //Constants
	private const float degreesToRadians = 57.2958f;
	private const float sqrtOfTwo = 1.4142f;
	/// <summary>
	/// These set the count and speed (units per second) of the yellow and green rising particles,
	/// and their spread in local units on each side of centre.
	/// </summary>
	private const int greenEnergyParticlesCount = 5;
	private const int greenEnergyParticlesSpeed = 30;
	private const float greenEnergyParticlesPosRange = 60f;
	private const int blueEnergyParticlesCount = 10;

	private void Start () {
        energyComponent = GameController.Instance.EnergyComponent;
        
        energyComponent.EnergyArrivedEvent += EnergyArrivedHandler;
		energyComponent.EnergyRefill += EnergyRefillHandler;

		// The start size and position must be read before either handler runs, because both
		// handlers reset the disk to these values and then reshape it.
		diskStartSize = energyDisk.GetComponent<RectTransform> ().sizeDelta;
		diskStartPosition = energyDisk.GetComponent<RectTransform> ().anchoredPosition;

        // A pending refill flag plays the fast fill; otherwise the current energy is shown with
        // its countdown.
        if (energyComponent.IsEnergyRefill)
        {
			EnergyRefillHandler();
        }else{
            EnergyArrivedHandler();
        }
	}

    /// <summary>
    /// Unsubscribes so the shared EnergyComponent no longer calls handlers on this destroyed meter.
    /// </summary>
    private void OnDestroy(){
        energyComponent.EnergyArrivedEvent -= EnergyArrivedHandler;
        energyComponent.EnergyRefill -= EnergyRefillHandler;
    }

    private void EnergyRefillHandler(){
        Debug.Log("EnergyRefillHandler");

        // Clearing the flag stops a later Start from replaying the same refill.
        energyComponent.IsEnergyRefill = false;

        // The fast fill is kept in fillRoutine like the countdown, so either one is stopped here;
        // the particle coroutines are not stored.
        if(fillRoutine != null){
            StopCoroutine(fillRoutine);
        }

        timer.text = string.Empty;

        EnergyType eType = energyComponent.Type;
        maxGames = energyComponent.MaxGames;

        // The reset must come before FastFilling, which reads the disk's current width as the full
        // circle width R.
        ResetEnergyDisk();
		energyDisk.SetActive(true);
		energyLeft.text = energyComponent.GamesRemainingBeforeLevelUp.ToString();
		// This is called after the disk is activated, so for INFINITE, whose sprite setup hides
		// the disk, the disk ends up hidden.
		SetEnergySprites(eType);

        switch (eType)
        {
            case EnergyType.YELLOW:
                StartCoroutine(SpawnUpParticles(eType));
				fillRoutine = StartCoroutine(FastFilling());
				break;
            case EnergyType.GREEN:
                StartCoroutine(SpawnUpParticles(eType));
				fillRoutine = StartCoroutine(FastFilling());
				break;
            case EnergyType.BLUE:
				StartCoroutine(SpawnCircleParticles(eType));
				fillRoutine = StartCoroutine(FastFilling());
				break;
            case EnergyType.PURPLE:
				StartCoroutine(SpawnCircleParticles(eType));
				fillRoutine = StartCoroutine(FastFilling());
				break;
            // Infinite energy shows no count and starts no fill coroutine, and its single particle
            // does not move.
            case EnergyType.INFINITE:
				energyLeft.text = string.Empty;
				SpawnSingleInfiniteParticle();
				break;
        }
    }

    private void EnergyArrivedHandler(){
        // Another energy type takes the old particles away with their coroutines, so the spawn
        // guards below let the new type's particles in.
        if (type != energyComponent.Type){
            StopAllCoroutines();
            foreach (Transform particle in particleParent.transform){
                Destroy(particle.gameObject);
            }
            // Destroy takes effect only at the end of the frame, so detaching makes childCount
            // drop to zero at once for the spawn guards.
            particleParent.transform.DetachChildren();
        }
        type = energyComponent.Type;

        gamesRemaining = energyComponent.GamesRemaining;
        maxGames = energyComponent.MaxGames;
        fillOneTime = energyComponent.FillOneTime;
        timerEnd = energyComponent.TimerEnd;

        // The old countdown is stopped even for the same type, since SetEnegry restarts it from
        // the new timerEnd.
        if (fillRoutine != null){
			StopCoroutine(fillRoutine);
        }

		SetEnegry();
	}

    // Defines a sprites set for a specific energy type(Yellow, Blue, Green, Purple, Infinite)
	private void SetEnergySprites(EnergyType eType) {
        switch (eType)
        {
            case EnergyType.YELLOW:
                energyDisk.GetComponent<Image>().color = new Color(1f, 0.86f, 0.08f);
				energyFill.sprite = energies[0];
				break;
            case EnergyType.GREEN:
                energyDisk.GetComponent<Image>().color = new Color(0.92f, 1f, 0.73f);
				energyFill.sprite = energies[1];
				break;
            case EnergyType.BLUE:
                energyDisk.GetComponent<Image>().color = new Color(0.73f, 0.92f, 1f);
				energyFill.sprite = energies[2];
				break;
            case EnergyType.PURPLE:
                energyDisk.GetComponent<Image>().color = new Color(1f, 0f, 1f);
                energyFill.sprite = energies[3];
                break;
            // INFINITE keeps the disk's colour and hides the disk instead.
            case EnergyType.INFINITE:
                energyFill.sprite = energies[4];
                energyDisk.SetActive(false);
				break;
        }
	}

    /// <summary>
    /// Undoes the circle-slice resizing and the vertical move done by the fill coroutines.
    /// </summary>
    private void ResetEnergyDisk(){
        energyDisk.GetComponent<RectTransform>().sizeDelta = diskStartSize;
		energyDisk.GetComponent<RectTransform>().anchoredPosition = diskStartPosition;
	}

	// The entry point for all our energy functions.
	public void SetEnegry() {
		// The disk is reset first for every type, so Filling reads the start width as R.
		ResetEnergyDisk();
		SetEnergySprites(type);

        switch (type)
        {
            case EnergyType.YELLOW:
				energyLeft.text = gamesRemaining.ToString();
				// Particles are started on every call, but their childCount guards skip spawning
				// when a full set is already present.
				StartCoroutine(SpawnUpParticles(type));
                // When the games are full there is nothing to count down, so the disk and timer
                // are hidden. Otherwise Filling runs until timerEnd.
                if (gamesRemaining != maxGames){
					energyDisk.SetActive(true);
					fillRoutine = StartCoroutine(Filling());
				}else{
					energyDisk.SetActive(false);
					timer.text = string.Empty;
				}
				break;
            case EnergyType.GREEN:
				energyLeft.text = gamesRemaining.ToString();
				StartCoroutine(SpawnUpParticles(type));
				if (gamesRemaining != maxGames){
					energyDisk.SetActive(true);
					fillRoutine = StartCoroutine(Filling());
				}else{
					energyDisk.SetActive(false);
					timer.text = string.Empty;
				}
				break;
            case EnergyType.BLUE:
				energyLeft.text = gamesRemaining.ToString();
				StartCoroutine(SpawnCircleParticles(type));
				if (gamesRemaining != maxGames){
					energyDisk.SetActive(true);
					fillRoutine = StartCoroutine(Filling());
				}else{
					energyDisk.SetActive(false);
					timer.text = string.Empty;
				}
				break;
            case EnergyType.PURPLE:
                energyLeft.text = gamesRemaining.ToString();
                StartCoroutine(SpawnCircleParticles(type));
                if (gamesRemaining != maxGames){
                    energyDisk.SetActive(true);
                    fillRoutine = StartCoroutine(Filling());
                }else{
                    energyDisk.SetActive(false);
                    timer.text = string.Empty;
                }
                break;
            case EnergyType.INFINITE:
				energyLeft.text = string.Empty;
				timer.text = string.Empty;
				SpawnSingleInfiniteParticle();
				break;
        }
	}

    // Converts the double value into the mm:ss time format.
	private string TimeToString(double time) {
		// The int cast applies before the division, and whole hours wrap away: 3725 seconds gives
		// 62 % 60 = 2 minutes and 5 seconds, shown as "02:05".
		int minutes = (int)time / 60 % 60;
		int seconds = (int)time % 60;
		return string.Format ("{0:00}:{1:00}", minutes, seconds);
	}

    // Fast Energy level rising down up.
	private IEnumerator FastFilling(){
        MusicManager.Instance.EnergyRecharge();

        float diskSize = energyDisk.GetComponent<RectTransform>().sizeDelta.y;
		float R = energyDisk.GetComponent<RectTransform>().sizeDelta.x;
		float halfFillAmount = 0.5f;
		// The fill starts from the level-up games count, e.g. 2 of 5 gives 0.4, and then rises to
		// full.
		energyFill.fillAmount = (float)energyComponent.GamesRemainingBeforeLevelUp / (float)maxGames;

		// The fill rises by 0.3 per second, so from empty it takes about 3.3 seconds after the
		// one-second pause.
		float fillingSpeed = 0.3f;
		// The width follows a circle chord: R·sqrt(1-(1-f/0.5)²) equals R at f = 0.5 and zero at f
		// = 0 and 1, and f = 0.25 gives about 0.87R.
		var energyDiskRT = energyDisk.GetComponent<RectTransform>();

        //Circle equation
		energyDiskRT.sizeDelta = new Vector2(R * Mathf.Sqrt(1f - Mathf.Pow(1f - energyFill.fillAmount / halfFillAmount, 2f)),
                                             energyDiskRT.sizeDelta.y);

        //Changing the disk position
		energyDiskRT.anchoredPosition = new Vector2(energyDiskRT.anchoredPosition.x,
		                                            energyFill.fillAmount * diskTopPosition);

		yield return new WaitForSeconds(1f);

		while (energyFill.fillAmount < 1f){
			energyFill.fillAmount += fillingSpeed * Time.deltaTime;

            //Circle equation
			energyDiskRT.sizeDelta = new Vector2(R * Mathf.Sqrt(1f - Mathf.Pow(1f - energyFill.fillAmount / halfFillAmount, 2f)),
                                                 energyDiskRT.sizeDelta.y);

			//Changing the disk position.
			energyDiskRT.anchoredPosition = new Vector2(energyDiskRT.anchoredPosition.x,
			                                            energyFill.fillAmount * diskTopPosition);

			// Shows whole games as the fill passes each step, e.g. a fill of 0.65 with 5 games
			// shows 3.
			energyLeft.text = ((int)(energyFill.fillAmount * maxGames)).ToString();
			yield return null;
		}

		// The last frame can show one game less, so the full count is set after the loop, before
		// the disk is reset and hidden.
		energyLeft.text = maxGames.ToString();
		ResetEnergyDisk();
		energyDisk.SetActive(false);
	}

    // Modified energy level rising up
	private IEnumerator Filling(){
        float diskSize = energyDisk.GetComponent<RectTransform>().sizeDelta.y;
		float R = energyDisk.GetComponent<RectTransform>().sizeDelta.x;
		float halfFillAmount = 0.5f;

        // Gives the time left until the next game: timerEnd minus the local clock corrected by the
        // server offset, in milliseconds.
        double timerDiff = timerEnd - (TimeGetter.SystemTime + ConnectionController.Instance.Timediff);

        // Adds the elapsed share of the current game: with 2 of 5 games, fillOneTime 60000 and
        // 15000 left, this gives 0.4 + 45000/300000 = 0.55.
        energyFill.fillAmount = gamesRemaining / (float)maxGames + (float)((fillOneTime - timerDiff) / (fillOneTime * maxGames));
        // From here on, timerDiff counts seconds for both the display and the loop.
        timerDiff /= 1000;

		var wait = new WaitForSeconds(1f);
		var energyDiskRT = energyDisk.GetComponent<RectTransform>();

        //Timer count down
		while (timerDiff > 0){
            timer.text = TimeToString(timerDiff);
			--timerDiff;

			// Each tick adds one second's share of the whole bar, which is 1000/300000 ≈ 0.0033 in
			// the example above.
			energyFill.fillAmount += 1000f / (float)(fillOneTime * maxGames);

            //Circle equation
			energyDiskRT.sizeDelta = new Vector2(R * Mathf.Sqrt(1f - Mathf.Pow(1f - energyFill.fillAmount / halfFillAmount, 2f)),
                                                 energyDiskRT.sizeDelta.y);

			//Changing the disk position.
			energyDiskRT.anchoredPosition = new Vector2(energyDiskRT.anchoredPosition.x,
			                                            energyFill.fillAmount * diskTopPosition);

            yield return wait;
		}
	}

    // Spawns particles that raises up for vertical ones.
	private IEnumerator SpawnUpParticles(EnergyType et){
		// Nothing is spawned when the parent already holds five children, so a repeat call does
		// not add a second set.
		if (particleParent.transform.childCount < greenEnergyParticlesCount){
            //Delay between the particles spawn.
			var wait = new WaitForSeconds(spawnDelayOne);
			GameObject[] particlesOneHolder = new GameObject[greenEnergyParticlesCount];

			yield return wait;

			// i advances only when a particle is spawned, so while the fill is at or below 0.3 the
			// loop keeps waiting and retries after each delay.
			for (int i = 0; i < greenEnergyParticlesCount;){

                if (energyFill.fillAmount > 0.3f){

                    if (et == EnergyType.YELLOW){
						particlesOneHolder[i] = Instantiate(particleSystemEnergyYellow,
                                                              particleParent.transform);
					}else{
						particlesOneHolder[i] = Instantiate(particleSystemEnergyGreen,
                                                              particleParent.transform);
					}

					StartCoroutine(ParticleUpRide(particlesOneHolder[i]));
					++i;
				}

				yield return wait;
			}
		}
	}

    private IEnumerator ParticleUpRide(GameObject particle){
        float diskSize = energyDisk.GetComponent<RectTransform>().sizeDelta.x;
		// The x range shrinks with the disk: at half the start width, particles start within ±30
		// instead of ±60.
		float xPos = Random.Range(-diskSize / diskStartSize.x * greenEnergyParticlesPosRange,
		                          diskSize / diskStartSize.x * greenEnergyParticlesPosRange);

		particle.transform.localPosition = new Vector3(xPos, -greenEnergyParticlesPosRange + Random.Range(-5f, 5f),
		                                               particle.transform.localPosition.z);

		while (true){
            // Once the particle object is destroyed, the loop keeps running but skips the move.
            if (particle != null){
				particle.transform.localPosition = new Vector3(particle.transform.localPosition.x,
				                                               particle.transform.localPosition.y + greenEnergyParticlesSpeed * Time.deltaTime,
				                                               particle.transform.localPosition.z);

				// A particle goes back to the bottom once it passes the fill line or the top of
				// its range. With the default 195 and a fill of 0.6, the line is at y = 117 - 97.5
				// = 19.5.
				if (particle.transform.localPosition.y + diskTopPosition / 2f > energyFill.fillAmount * diskTopPosition
				    || particle.transform.localPosition.y > greenEnergyParticlesPosRange){

					diskSize = energyDisk.GetComponent<RectTransform>().sizeDelta.x;
					xPos = Random.Range(-diskSize / diskStartSize.x * greenEnergyParticlesPosRange,
					                    diskSize / diskStartSize.x * greenEnergyParticlesPosRange);

					particle.transform.localPosition = new Vector3(xPos, -greenEnergyParticlesPosRange + Random.Range(-5f, 5f),
					                                               particle.transform.localPosition.z);
				}
			}

			yield return null;
		}
	}

    // Spawns particles that moving in a circle
	private IEnumerator SpawnCircleParticles(EnergyType et){
		// This uses the same guard as the rising particles but with a cap of ten holders, and
		// spawning waits until the fill is above one half.
		if (particleParent.transform.childCount < blueEnergyParticlesCount){
			var wait = new WaitForSeconds(spawnDelayTwo);

			yield return wait;

			for (int i = 0; i < blueEnergyParticlesCount;){

                if (energyFill.fillAmount > 0.5f){
					// The holder is what moves; the blue or purple effect rides inside it.
					var particleHolder = Instantiate(particleHolderPrefab, particleParent.transform);

					if (et == EnergyType.BLUE){
						Instantiate(particleSystemEnergyBlue, particleHolder.transform);
					}else{
                        Instantiate(particleSystemEnergyPurple, particleHolder.transform);
					}

					StartCoroutine(ParticleCircleRide(particleHolder));
					++i;
				}

				yield return wait;
			}
		}
	}

    private IEnumerator ParticleCircleRide(GameObject particleHolder){

		//Circle radius
		float ro = Random.Range(40f, 80f);
        // The angle is in radians, since it goes straight into Mathf.Cos and Mathf.Sin, so the
        // speed is in radians per second.
        float fi = -90;

		//Real degrees per frame speed discribes this speed and not the value of fi as we change it.
        bool clockwise = Random.Range(0, 2) == 0;

		// The speed drifts between these bounds at 0.5 per second and turns around at each end.
		float maxSpeed = 1.2f;
		float minSpeed = 0.8f;

		//Defines an instant speed of the particle.
        float speed = Random.Range(minSpeed, maxSpeed);
		//Defines whether particle accelerates or decelerates for now
		bool speedUp = false;

		while(true){
			if (clockwise){
				fi += speed * Time.deltaTime;
			}else{
				fi -= speed  * Time.deltaTime;
			}

			// The particle circles a centre 50 units above particleYOffset. sin(fi)+1 runs from 0
			// at the bottom to 2 at the top, so the test below turns the particle back once its
			// height share passes the fill, e.g. above a sine of 0.5 at a fill of 0.75.
			particleHolder.transform.localPosition = new Vector3(ro*Mathf.Cos(fi),
                                                                 particleYOffset + 50 + ro*Mathf.Sin(fi),
			                                                     particleHolder.transform.localPosition.z);

            //Changing speed
			if (speedUp){
                if (speed < maxSpeed){
					speed += Time.deltaTime / 2;
				}else{
					speedUp = false;
				}
			}else{
                if (speed > minSpeed){
					speed -= Time.deltaTime / 2;
				}else{
					speedUp = true;
				}
			}

			//Reverse direction
			if (Mathf.Sin(fi) + 1f > 2*energyFill.fillAmount){
                clockwise = !clockwise;
			}

			yield return null;
		}
	}

    // Spawn a single infinity sign
	private void SpawnSingleInfiniteParticle(){
		// Places one infinity effect with no movement coroutine, so it stays at its prefab
		// position.
		Instantiate(particleSystemEnergyInfinite, particleParent.transform);
	}

    // Spawn a particles that moving in the infinity sign shape
	private void SpawnInfiniteParticles(){
		var particle = Instantiate(particleSystemEnergyInfinite, particleParent.transform);
		StartCoroutine(ParticleInfinityRide(particle));
	}

    // Contains the function that moves particles in the infinity shape
	private IEnumerator ParticleInfinityRide(GameObject particle){

		float ro = 65;
        float fi = 0;

		while(true){
			// Traces a figure eight: x runs one cosine cycle and y two sine cycles per 360 degrees
			// of fi, with y flattened by 2.25 to at most about 29 units. Dividing by
			// degreesToRadians turns degrees into radians.
			particle.transform.localPosition = new Vector3(ro*Mathf.Cos(fi/degreesToRadians),
			                                             particleYOffset + ro*Mathf.Sin(fi*2/degreesToRadians)/2.25f,
			                                             particle.transform.localPosition.z);
			// fi is in degrees, so at 100 per second one loop takes 3.6 seconds.
			fi += 100 * Time.deltaTime;

			yield return null;
		}
	}
}
