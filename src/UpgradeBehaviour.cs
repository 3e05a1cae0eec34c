using UnityEngine;

/// <summary>
/// The upgrade panel: sells the three board packs through the store and answers which packs are
/// owned. A pack is owned while its KulKar flag is set and not revoked.
/// </summary>
public class UpgradeBehaviour : NorvitiaPanel
{
	public const string PACK1 = "pack1";
	public const string PACK2 = "pack2";
	public const string PACK3 = "pack3";

	public override Transform GetPanelTransform()
	{
		return SceneMain.Instance.TransformPanelRightUpgrade;
	}

	public override PANEL_TYPE GetPanelType()
	{
		return PANEL_TYPE.MAIN;
	}

	public override bool HasAds()
	{
		return false;
	}

	public bool KjoptPakke1()
	{
		return Globals.options.KulKar && !Globals.options.RevokedKulKar;
	}

	public bool KjoptPakke2()
	{
		return Globals.options.KulKar2 && !Globals.options.RevokedKulKar2;
	}

	public bool KjoptPakke3()
	{
		return Globals.options.KulKar3 && !Globals.options.RevokedKulKar3;
	}

	public bool KjoptEnPakke()
	{
		return KjoptPakke1() || KjoptPakke2() || KjoptPakke3();
	}

	public bool KjoptIngenPakker()
	{
		return !KjoptEnPakke();
	}

	public bool KjoptAllePakker()
	{
		return KjoptPakke1() && KjoptPakke2() && KjoptPakke3();
	}

	public bool IkkeKjoptAllePakker()
	{
		return !KjoptAllePakker();
	}

	public bool KjoptPakke(string pack)
	{
		switch (pack)
		{
			case PACK1: return KjoptPakke1();
			case PACK2: return KjoptPakke2();
			case PACK3: return KjoptPakke3();
		}
		return false;
	}

	/// <summary>
	/// Gives the player a pack ("pack1".."pack3") and rebuilds the board lists with its boards.
	/// </summary>
	public void UnlockPurchase(string pack, bool showMessage)
	{
		switch (pack)
		{
			case PACK1:
				Globals.options.KulKar = true;
				Globals.options.RevokedKulKar = false;
				break;
			case PACK2:
				Globals.options.KulKar2 = true;
				Globals.options.RevokedKulKar2 = false;
				break;
			case PACK3:
				Globals.options.KulKar3 = true;
				Globals.options.RevokedKulKar3 = false;
				break;
			default:
				return;
		}

		SceneMain.Instance.TheBoardGroupList.ForceSetup();
		Globals.saveManager.Save(true, true);

		if (showMessage)
		{
			SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("PURCHASE COMPLETED"), Globals.textManager.GetText("OK"));
		}
	}

	public void ButtonBuyPack1()
	{
		Buy(PACK1);
	}

	public void ButtonBuyPack2()
	{
		Buy(PACK2);
	}

	public void ButtonBuyPack3()
	{
		Buy(PACK3);
	}

	void Buy(string pack)
	{
		if (KjoptPakke(pack))
			return;

		NorvitiaIapSystem.Instance.Purchase(pack, PurchaseResult);
	}

	/// <summary>
	/// The store's answer; only a paid purchase unlocks the pack.
	/// </summary>
	public void PurchaseResult(string productId, bool success)
	{
		if (success)
		{
			UnlockPurchase(productId, true);
		}
		else
		{
			SceneMain.Instance.TheMessageBoxBehaviour.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("PURCHASE FAILED"), Globals.textManager.GetText("OK"));
		}
	}
}
