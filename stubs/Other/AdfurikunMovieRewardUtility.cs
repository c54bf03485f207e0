// Stands in for the Adfurikun video-ad SDK's reward component. No ad is ever available, unless a test calls
// test_make_ready; then playMovieReward reports that test's status to the source object.
using System.Collections;
using UnityEngine;

public class AdfurikunMovieRewardUtility : MonoBehaviour
{
	public enum ADF_MovieStatus
	{
		NOT_INIT, PREPARING, PREPARED, FINISH, FINISH_ERROR, CLOSED,
		NOTPREPARED, PREPARESUCCESS, STARTPLAYING, FINISHEDPLAYING, FAILEDPLAYING, ADCLOSE,
	}

	GameObject mSource;
	bool mReady;
	ADF_MovieStatus mStatus;

	public void setMovieRewardSrcObject(GameObject source) => mSource = source;

	public bool isPreparedMovieReward() => mReady;

	public void playMovieReward()
	{
		if (mReady && mSource != null) mSource.SendMessage("MovieRewardCallback", new ArrayList { (int)mStatus });
	}

	// Tests only.
	public void test_make_ready(ADF_MovieStatus status)
	{
		mReady = true;
		mStatus = status;
	}
}
