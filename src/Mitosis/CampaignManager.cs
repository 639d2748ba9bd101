/*
 * Static access to campaign data held by GlobalGameDataManager. LoadCampaignData loads the
 * commondata bundle and replaces the data with its CampaignData JSON when present, otherwise
 * leaving it unchanged. OverwriteServerData copies sale start and end dates onto campaigns,
 * creating missing ones by ID. It then reloads storedata and the store so that expiry checks see
 * the new dates.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.U2D;
using Object = UnityEngine.Object;

namespace Mitosis
{
    public class CampaignManager
    {
        public static CampaignContainerModel CampaignData
        {
            get { return GlobalGameDataManager.CampaignData; }
            set { GlobalGameDataManager.CampaignData = value; }
        }

        public static void LoadCampaignData()
        {
            AssetManager.LoadBundle("commondata");

            if (AssetManager.DoesBundleContainAsset("commondata", "CampaignData"))
            {
                CampaignData = AssetManager.LoadJson<CampaignContainerModel>("commondata", "CampaignData");
            }
        }

        public static void OverwriteServerData(StoreServerData storeData)
        {
            //Update campaign times with server data
            if (storeData != null && storeData.sales != null)
            {
                // Unloaded before the dates change and loaded again afterwards, so the stack is
                // rebuilt against the new expiry. The rebuild happens only if this unload drops
                // the stack's count to zero; otherwise the count just returns to its previous
                // value.
                AssetManager.UnloadBundle("storedata");

                foreach (var saleData in storeData.sales)
                {
                    string campaignId = saleData.associatedCampaignId;

                    if (!string.IsNullOrEmpty(campaignId))
                    {
                        CampaignModel campaignModel;

                        //Add the campaign if we don't have it already, helps with external updating of the campaign data
                        if (CampaignData.Campaigns.ContainsKey(campaignId))
                        {
                            campaignModel = CampaignData.Campaigns[campaignId];
                        }
                        else
                        {
                            campaignModel = new CampaignModel();
                            campaignModel.CampaignId = campaignId;
                            CampaignData.Campaigns.Add(campaignId, campaignModel);
                        }

                        //Then update the times on the campaigns
                        campaignModel.startDate = saleData.startDate;
                        campaignModel.endDate = saleData.endDate;

                        // forceEnable can only re-enable a campaign; a false value leaves
                        // isDisabled as it was.
                        if (saleData.forceEnable)
                        {
                            campaignModel.isDisabled = false;
                        }
                    }
                }

                AssetManager.LoadBundle("storedata");
                StoreManager.LoadData();
            }
        }
    }
}
