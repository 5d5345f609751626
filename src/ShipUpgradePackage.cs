/*
 * Copies one upgrade package's stats, materials and mesh onto a ship, and formats those stats for
 * tooltips. The package's own GameObject holds template Thruster, EnergyPool, ScrapPool,
 * MeshRenderer and MeshFilter components. CheckComponentReferences finds these once and caches
 * them in the protected fields. InstallUpgrades then hands each cached component to the ship
 * component of the same kind. GetTooltipStatString reads the same cached fields, so the cache must
 * be filled before a tooltip is built.
 */
using UnityEngine;

public class ShipUpgradePackage : MonoBehaviour
{
	public int m_UpgradeLevel = 1;
	public int m_MaxUpgradeLevel = 3;
	
	public GameObject m_Icon;
	public UITooltip m_TooltipPrefab;
	
	public ShipUpgradePackage m_NextUpgradePackagePrefab;
	
	public BasicEffect m_EquipEffect;

	protected Thruster m_MyThrusters;
	protected EnergyPool[] m_MyEnergyPools = null;
	protected EnergyPool m_MyHealthPool;
	protected EnergyPool m_MyManaPool;
	protected ScrapPool m_MyScrapPool;
	protected MeshRenderer m_MyMeshRenderer;
	protected MeshFilter m_MyMeshFilter;

	/// <summary>
	/// Each reference is looked up only while it is unset. The pool array is looked up again when
	/// it is null or empty. If two pools share a type, the later one becomes the cached health or
	/// mana pool.
	/// </summary>
	public void CheckComponentReferences()
	{
		if (null == m_MyThrusters)
		{
			m_MyThrusters = GetComponent<Thruster>();
		}
		if (null == m_MyEnergyPools || m_MyEnergyPools.Length == 0)
		{
			m_MyEnergyPools = GetComponents<EnergyPool>();
			foreach (EnergyPool energyPool in m_MyEnergyPools)
			{
				if (energyPool.m_EnergyType == EnergyPool.Type.HEALTH)
				{
					m_MyHealthPool = energyPool;
				}
				else if (energyPool.m_EnergyType == EnergyPool.Type.MANA)
				{
					m_MyManaPool = energyPool;
				}
			}
		}
		if (null == m_MyScrapPool)
		{
			m_MyScrapPool = GetComponent<ScrapPool>();
		}
		if (null == m_MyMeshRenderer)
		{
			m_MyMeshRenderer = GetComponent<MeshRenderer>();
		}
		if (null == m_MyMeshFilter)
		{
			m_MyMeshFilter = GetComponent<MeshFilter>();
		}
	}

	public virtual int GetUpgradeLevel()
	{
		return m_UpgradeLevel;
	}
	
	public virtual bool CanBeUpgraded()
	{
		// Both conditions must hold: at level 3 with a maximum of 3, this returns false even when
		// a next prefab is set.
		return (m_UpgradeLevel < m_MaxUpgradeLevel && null != m_NextUpgradePackagePrefab);
	}
	
	public virtual ShipUpgradePackage GetNextUpgradePrefab()
	{
		return m_NextUpgradePackagePrefab;
	}
	
	public virtual void InstallUpgrades(GameObject ShipGameObject, bool Initial)
	{
		if (null == ShipGameObject)
		{
			return;
		}

		// Fills the cache first, so installing works even if nothing has called
		// CheckComponentReferences yet.
		CheckComponentReferences();

		Thruster shipThrusters = ShipGameObject.GetComponent<Thruster>();
		if (null != shipThrusters && null != m_MyThrusters)
		{
			shipThrusters.InstallUpgrade(m_MyThrusters);
		}

		EnergyPool[] shipEnergyPools = ShipGameObject.GetComponents<EnergyPool>();
		// Each ship pool takes the first package pool of the same energy type. Ship pools with no
		// match are left as they are. Only energy pools receive the Initial flag.
		if (shipEnergyPools.Length != 0 && null != m_MyEnergyPools && m_MyEnergyPools.Length != 0)
		{
			foreach (EnergyPool energyPool in shipEnergyPools)
			{
				foreach (EnergyPool myEnergyPool in m_MyEnergyPools)
				{
					if (energyPool.m_EnergyType == myEnergyPool.m_EnergyType)
					{
						energyPool.InstallUpgrade(myEnergyPool, Initial);
						break;
					}
				}
			}
		}

		ScrapPool shipScrapPool = ShipGameObject.GetComponent<ScrapPool>();
		if (null != shipScrapPool && null != m_MyScrapPool)
		{
			shipScrapPool.InstallUpgrade(m_MyScrapPool);
		}

		MeshRenderer shipMeshRenderer = ShipGameObject.GetComponent<MeshRenderer>();
		if (null != shipMeshRenderer && null != m_MyMeshRenderer)
		{
			// Assigning the full materials array after the single material replaces every slot.
			// Both read the package's shared assets.
			shipMeshRenderer.material = m_MyMeshRenderer.sharedMaterial;
			shipMeshRenderer.materials = m_MyMeshRenderer.sharedMaterials;
		}

		MeshFilter shipMeshFilter = ShipGameObject.GetComponent<MeshFilter>();
		if (null != shipMeshFilter && null != m_MyMeshFilter)
		{
			shipMeshFilter.mesh = m_MyMeshFilter.sharedMesh;
		}
		
		bool IsLocalPlayer = false;
		// The ship answers through the ref bool. The equip effect plays only when the ship reports
		// itself as the local player.
		Messenger<bool>.Broadcast (ShipGameObject, "GetIsLocalPlayer", ref IsLocalPlayer);
		if (IsLocalPlayer)
		{
			BasicEffect.PlayEffect (ShipGameObject, m_EquipEffect);
		}
	}
	
	public virtual GameObject GetIconPrefab()
	{
		return m_Icon;
	}
	
	public virtual UITooltip GetTooltipPrefab()
	{
		return m_TooltipPrefab;
	}
	
	/// <summary>
	/// Unlike InstallUpgrades, this method does not call CheckComponentReferences. It reads only
	/// the cached fields. Stat fields it does not handle return an empty string.
	/// </summary>
	public virtual string GetTooltipStatString (UITooltip.StatFields EnumIndex, int Level)
	{
		switch (EnumIndex) {
			case UITooltip.StatFields.Text_Stats2:
				return m_MyThrusters.m_MaxNormalSpeed.ToString ("F0")+ "/" + LocalizationManager.Translate("Tooltip_s");
			case UITooltip.StatFields.Text_Stats3:
				// Regeneration per second is amount divided by interval. For example, amount 5
				// with interval 0.5 gives 5 × 2 = 10, shown as "10/" plus the translated unit. A
				// missing health pool shows "---".
				return (null != m_MyHealthPool) ? (m_MyHealthPool.m_RegenerationAmount * (1.0f / m_MyHealthPool.m_RegenerationInterval)).ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s") : "---";
			case UITooltip.StatFields.Text_Stats5:
				// The multiplier is shown with one decimal, so 1.5 becomes "x1.5".
				return "x" + m_MyScrapPool.m_LevelThresholdMultiplier.ToString("F1");
			case UITooltip.StatFields.Text_Stats6:
				return m_MyThrusters.m_AfterburnerOverheatEnergyLevel.ToString("F0") + "/" + m_MyThrusters.m_AfterburnerRestoredEnergyLevel.ToString("F0");
			case UITooltip.StatFields.Text_Stats7:
				return (null != m_MyManaPool) ? (m_MyManaPool.m_RegenerationAmount * (1.0f / m_MyManaPool.m_RegenerationInterval)).ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s") : "---";
			case UITooltip.StatFields.Text_StatsEnergy:
				// Include level in tooltip because the healthpool values are updated AFTER this function
				int healthLevel = Mathf.Max(Level-1,0);
				// For example, Level 3 with m_Max 100 and a bonus of 10 per level gives 100 + 2 ×
				// 10 = 120. Levels 0 and 1 add no bonus.
				return (null != m_MyHealthPool) ? (m_MyHealthPool.m_Max + healthLevel * m_MyHealthPool.m_BonusPerLevel).ToString("F0") : "---";
			case UITooltip.StatFields.Text_StatsMana:
				// Include level in tooltip because the healthpool values are updated AFTER this function
				int manaLevel = Mathf.Max(Level-1,0);
				return (null != m_MyManaPool) ? (m_MyManaPool.m_Max + manaLevel * m_MyManaPool.m_BonusPerLevel).ToString("F0"): "---";
			case UITooltip.StatFields.Text_StatsCargo:
				return m_MyScrapPool.m_Capacity.ToString("F0");
		}
		return string.Empty;
	}
}
