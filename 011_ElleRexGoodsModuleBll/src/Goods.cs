/*
 * Business layer for goods records and the extra pictures attached to them. Goods and its nested
 * Pictures each take a web request through ExecuteService, pick a method by the Operation query
 * value, and pass form and query values on as dictionaries keyed by column names. Add and Modify
 * turn empty text into DBNull and parse id strings into Guids, then hand the dictionary to the Dal
 * property, which is the base DalBase cast to the module's data interface. Goods writes such as
 * Add, Modify, Delete and the flag toggles call SmartUpdate, which queues page generation for the
 * goods page, its category chain and its brand when a site setting is on. Upload methods run in
 * two modes chosen by isLast: one picks the target path, and the other records the saved file,
 * builds an optional thumbnail and watermark, and deletes the replaced file.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Resources;
using System.Data;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using CalbeRio;

namespace ElleRex.GoodsModule.Bll
{
    /// <summary>
    /// 商品
    /// </summary>
    public class Goods : DbObjectBase, IGoods
    {
        /// <summary>
        /// Hands all four arguments unchanged to the DbObjectBase constructor and does nothing
        /// else.
        /// </summary>
        public Goods(int instanceID, string lang, bool checkRight, string database): base(instanceID, lang, checkRight, database)
        {
        }

        /// <summary>
        /// Dispatches one web request by the Operation query value and returns what the chosen
        /// method returns. Add gives the new Guid, List gives a DataTable, the Get* and
        /// GetInnerIDFromGuid branches give an int, and IsNoExist gives a bool. Every other branch
        /// leaves the result null. An unknown or absent Operation matches no branch and throws an
        /// exception whose message is the resource key lang_header_param.
        /// </summary>
        public override object ExecuteService(HttpContext context)
        {
            object result = null;
            string operation = context.Request.QueryString["Operation"];

            if (operation == "Add")
            {
                // Builds the new record from form fields. Each optional field is copied only when
                // the form carries it, so an absent field never reaches Add at all. A field sent
                // empty is kept as an empty string, and Add turns most such values into DBNull.
                Dictionary<string, object> item = new Dictionary<string, object>();
                // No is the one field set unconditionally. When the form lacks it the key holds
                // null, and Add passes that value through with no normalization.
                item["P1856_2_26"] = context.Request.Form["No"];
                string strBarCode = context.Request.Form["BarCode"];
                if (strBarCode != null) item["P1856_2_277"] = strBarCode;
                string strCategoryID = context.Request.Form["CategoryID"];
                if (strCategoryID != null) item["P1856_2_27"] = strCategoryID;
                string strCategoryName = context.Request.Form["CategoryName"];
                // Localized columns get the current Lang appended to the key, so the key differs
                // per language. With Lang "en" this key would be P1856_2_70en. The same suffix
                // rule applies to the name, brand name, description, property, spec and both meta
                // keys.
                if (strCategoryName != null) item["P1856_2_70" + Lang] = strCategoryName;
                string strCategoryPageGenerate = context.Request.Form["CategoryPageGenerate"];
                if (strCategoryPageGenerate != null) item["P1856_2_439"] = strCategoryPageGenerate;
                string strCategoryPageTemplate = context.Request.Form["CategoryPageTemplate"];
                if (strCategoryPageTemplate != null) item["P1856_2_418"] = strCategoryPageTemplate;
                string strCategoryPageID = context.Request.Form["CategoryPageID"];
                if (strCategoryPageID != null) item["P1856_2_417"] = strCategoryPageID;
                string strCategoryPageExtension = context.Request.Form["CategoryPageExtension"];
                if (strCategoryPageExtension != null) item["P1856_2_419"] = strCategoryPageExtension;
                string strBrandID = context.Request.Form["BrandID"];
                if (strBrandID != null) item["P1856_2_29"] = strBrandID;
                string strBrandName = context.Request.Form["BrandName"];
                if (strBrandName != null) item["P1856_2_72" + Lang] = strBrandName;
                string strBrandPageGenerate = context.Request.Form["BrandPageGenerate"];
                if (strBrandPageGenerate != null) item["P1856_2_440"] = strBrandPageGenerate;
                string strBrandPageTemplate = context.Request.Form["BrandPageTemplate"];
                if (strBrandPageTemplate != null) item["P1856_2_421"] = strBrandPageTemplate;
                string strBrandPageID = context.Request.Form["BrandPageID"];
                if (strBrandPageID != null) item["P1856_2_420"] = strBrandPageID;
                string strBrandPageExtension = context.Request.Form["BrandPageExtension"];
                if (strBrandPageExtension != null) item["P1856_2_422"] = strBrandPageExtension;
                string strName = context.Request.Form["Name"];
                if (strName != null) item["P1856_2_30" + Lang] = strName;
                string strStock = context.Request.Form["Stock"];
                if (strStock != null) item["P1856_2_31"] = strStock;
                string strMarketPrice = context.Request.Form["MarketPrice"];
                if (strMarketPrice != null) item["P1856_2_32"] = strMarketPrice;
                string strSalePrice = context.Request.Form["SalePrice"];
                if (strSalePrice != null) item["P1856_2_34"] = strSalePrice;
                string strPromote = context.Request.Form["Promote"];
                if (strPromote != null) item["P1856_2_35"] = strPromote;
                string strPromotePrice = context.Request.Form["PromotePrice"];
                if (strPromotePrice != null) item["P1856_2_36"] = strPromotePrice;
                string strPromoteStart = context.Request.Form["PromoteStart"];
                if (strPromoteStart != null) item["P1856_2_37"] = strPromoteStart;
                string strPromoteEnd = context.Request.Form["PromoteEnd"];
                if (strPromoteEnd != null) item["P1856_2_38"] = strPromoteEnd;
                string strFreightTemplateID = context.Request.Form["FreightTemplateID"];
                if (strFreightTemplateID != null) item["P1856_2_345"] = strFreightTemplateID;
                string strWeight = context.Request.Form["Weight"];
                if (strWeight != null) item["P1856_2_41"] = strWeight;
                string strVolume = context.Request.Form["Volume"];
                if (strVolume != null) item["P1856_2_346"] = strVolume;
                string strPicture = context.Request.Form["Picture"];
                if (strPicture != null) item["P1856_2_42"] = strPicture;
                string strThumbnail = context.Request.Form["Thumbnail"];
                if (strThumbnail != null) item["P1856_2_43"] = strThumbnail;
                string strDescription = context.Request.Form["Description"];
                if (strDescription != null) item["P1856_2_45" + Lang] = strDescription;
                string strFile = context.Request.Form["File"];
                if (strFile != null) item["P1856_2_47"] = strFile;
                string strProperty = context.Request.Form["Property"];
                if (strProperty != null) item["P1856_2_445" + Lang] = strProperty;
                string strSpec = context.Request.Form["Spec"];
                if (strSpec != null) item["P1856_2_446" + Lang] = strSpec;
                string strPageGenerate = context.Request.Form["PageGenerate"];
                if (strPageGenerate != null) item["P1856_2_413"] = strPageGenerate;
                string strPageTemplate = context.Request.Form["PageTemplate"];
                if (strPageTemplate != null) item["P1856_2_414"] = strPageTemplate;
                string strPageID = context.Request.Form["PageID"];
                if (strPageID != null) item["P1856_2_415"] = strPageID;
                string strPageExtension = context.Request.Form["PageExtension"];
                if (strPageExtension != null) item["P1856_2_416"] = strPageExtension;
                string strMetaKeywords = context.Request.Form["MetaKeywords"];
                if (strMetaKeywords != null) item["P1856_2_50" + Lang] = strMetaKeywords;
                string strMetaDescription = context.Request.Form["MetaDescription"];
                if (strMetaDescription != null) item["P1856_2_51" + Lang] = strMetaDescription;
                string strCreateTime = context.Request.Form["CreateTime"];
                // A supplied CreateTime is later run through Convert.ToDateTime by Add, so it must
                // be parseable date text. When it is absent, Add uses the current time.
                if (strCreateTime != null) item["P1856_2_54"] = strCreateTime;
                string strHitCount = context.Request.Form["HitCount"];
                if (strHitCount != null) item["P1856_2_58"] = strHitCount;
                string strUp = context.Request.Form["Up"];
                if (strUp != null) item["P1856_2_61"] = strUp;
                string strDown = context.Request.Form["Down"];
                if (strDown != null) item["P1856_2_62"] = strDown;
                string strIsRecommended = context.Request.Form["IsRecommended"];
                if (strIsRecommended != null) item["P1856_2_66"] = strIsRecommended;
                string strIsHeld = context.Request.Form["IsHeld"];
                if (strIsHeld != null) item["P1856_2_67"] = strIsHeld;
                string strIsReleased = context.Request.Form["IsReleased"];
                // Flag values are written as sent. The Release, Recycle, Recommend and Hold
                // operations below set these same keys to true or false without going through the
                // form.
                if (strIsReleased != null) item["P1856_2_63"] = strIsReleased;
                string strIsDeleted = context.Request.Form["IsDeleted"];
                if (strIsDeleted != null) item["P1856_2_64"] = strIsDeleted;
                string strSubInstanceID = context.Request.Form["SubInstanceID"];
                // A SubInstanceID sent here is overwritten in Add when the user has to use a
                // default sub-instance; see the check in Add.
                if (strSubInstanceID != null) item["P1856_2_242"] = strSubInstanceID;
                // Add returns the Guid of the new record, and that Guid becomes the service
                // result.
                result = Add(item);
            }
            else if (operation == "Modify")
            {
                // Convert.ToInt32 on a missing ID query value gives 0 rather than throwing, so an
                // absent ID targets inner id 0. A non-numeric ID throws FormatException before any
                // change is built.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                // Only fields present in the form become changes. The dictionary handed to Modify
                // therefore holds just the columns the client sent, and that includes No, which
                // Add always sets.
                Dictionary<string, object> changes = new Dictionary<string, object>();
                string strNo = null;
                strNo = context.Request.Form["No"];
                if (strNo != null) changes["P1856_2_26"] = strNo;
                string strBarCode = null;
                strBarCode = context.Request.Form["BarCode"];
                if (strBarCode != null) changes["P1856_2_277"] = strBarCode;
                string strCategoryID = null;
                strCategoryID = context.Request.Form["CategoryID"];
                if (strCategoryID != null) changes["P1856_2_27"] = strCategoryID;
                string strCategoryName = null;
                strCategoryName = context.Request.Form["CategoryName"];
                if (strCategoryName != null) changes["P1856_2_70" + Lang] = strCategoryName;
                string strCategoryPageGenerate = null;
                strCategoryPageGenerate = context.Request.Form["CategoryPageGenerate"];
                if (strCategoryPageGenerate != null) changes["P1856_2_439"] = strCategoryPageGenerate;
                string strCategoryPageTemplate = null;
                strCategoryPageTemplate = context.Request.Form["CategoryPageTemplate"];
                if (strCategoryPageTemplate != null) changes["P1856_2_418"] = strCategoryPageTemplate;
                string strCategoryPageID = null;
                strCategoryPageID = context.Request.Form["CategoryPageID"];
                if (strCategoryPageID != null) changes["P1856_2_417"] = strCategoryPageID;
                string strCategoryPageExtension = null;
                strCategoryPageExtension = context.Request.Form["CategoryPageExtension"];
                if (strCategoryPageExtension != null) changes["P1856_2_419"] = strCategoryPageExtension;
                string strBrandID = null;
                strBrandID = context.Request.Form["BrandID"];
                if (strBrandID != null) changes["P1856_2_29"] = strBrandID;
                string strBrandName = null;
                strBrandName = context.Request.Form["BrandName"];
                if (strBrandName != null) changes["P1856_2_72" + Lang] = strBrandName;
                string strBrandPageGenerate = null;
                strBrandPageGenerate = context.Request.Form["BrandPageGenerate"];
                if (strBrandPageGenerate != null) changes["P1856_2_440"] = strBrandPageGenerate;
                string strBrandPageTemplate = null;
                strBrandPageTemplate = context.Request.Form["BrandPageTemplate"];
                if (strBrandPageTemplate != null) changes["P1856_2_421"] = strBrandPageTemplate;
                string strBrandPageID = null;
                strBrandPageID = context.Request.Form["BrandPageID"];
                if (strBrandPageID != null) changes["P1856_2_420"] = strBrandPageID;
                string strBrandPageExtension = null;
                strBrandPageExtension = context.Request.Form["BrandPageExtension"];
                if (strBrandPageExtension != null) changes["P1856_2_422"] = strBrandPageExtension;
                string strName = null;
                strName = context.Request.Form["Name"];
                if (strName != null) changes["P1856_2_30" + Lang] = strName;
                string strStock = null;
                strStock = context.Request.Form["Stock"];
                if (strStock != null) changes["P1856_2_31"] = strStock;
                string strMarketPrice = null;
                strMarketPrice = context.Request.Form["MarketPrice"];
                if (strMarketPrice != null) changes["P1856_2_32"] = strMarketPrice;
                string strSalePrice = null;
                strSalePrice = context.Request.Form["SalePrice"];
                if (strSalePrice != null) changes["P1856_2_34"] = strSalePrice;
                string strPromote = null;
                strPromote = context.Request.Form["Promote"];
                if (strPromote != null) changes["P1856_2_35"] = strPromote;
                string strPromotePrice = null;
                strPromotePrice = context.Request.Form["PromotePrice"];
                if (strPromotePrice != null) changes["P1856_2_36"] = strPromotePrice;
                string strPromoteStart = null;
                strPromoteStart = context.Request.Form["PromoteStart"];
                if (strPromoteStart != null) changes["P1856_2_37"] = strPromoteStart;
                string strPromoteEnd = null;
                strPromoteEnd = context.Request.Form["PromoteEnd"];
                if (strPromoteEnd != null) changes["P1856_2_38"] = strPromoteEnd;
                string strFreightTemplateID = null;
                strFreightTemplateID = context.Request.Form["FreightTemplateID"];
                if (strFreightTemplateID != null) changes["P1856_2_345"] = strFreightTemplateID;
                string strWeight = null;
                strWeight = context.Request.Form["Weight"];
                if (strWeight != null) changes["P1856_2_41"] = strWeight;
                string strVolume = null;
                strVolume = context.Request.Form["Volume"];
                if (strVolume != null) changes["P1856_2_346"] = strVolume;
                string strPicture = null;
                strPicture = context.Request.Form["Picture"];
                if (strPicture != null) changes["P1856_2_42"] = strPicture;
                string strThumbnail = null;
                strThumbnail = context.Request.Form["Thumbnail"];
                if (strThumbnail != null) changes["P1856_2_43"] = strThumbnail;
                string strDescription = null;
                strDescription = context.Request.Form["Description"];
                if (strDescription != null) changes["P1856_2_45" + Lang] = strDescription;
                string strFile = null;
                strFile = context.Request.Form["File"];
                if (strFile != null) changes["P1856_2_47"] = strFile;
                string strProperty = null;
                strProperty = context.Request.Form["Property"];
                if (strProperty != null) changes["P1856_2_445" + Lang] = strProperty;
                string strSpec = null;
                strSpec = context.Request.Form["Spec"];
                if (strSpec != null) changes["P1856_2_446" + Lang] = strSpec;
                string strPageGenerate = null;
                strPageGenerate = context.Request.Form["PageGenerate"];
                if (strPageGenerate != null) changes["P1856_2_413"] = strPageGenerate;
                string strPageTemplate = null;
                strPageTemplate = context.Request.Form["PageTemplate"];
                if (strPageTemplate != null) changes["P1856_2_414"] = strPageTemplate;
                string strPageID = null;
                strPageID = context.Request.Form["PageID"];
                if (strPageID != null) changes["P1856_2_415"] = strPageID;
                string strPageExtension = null;
                strPageExtension = context.Request.Form["PageExtension"];
                if (strPageExtension != null) changes["P1856_2_416"] = strPageExtension;
                string strMetaKeywords = null;
                strMetaKeywords = context.Request.Form["MetaKeywords"];
                if (strMetaKeywords != null) changes["P1856_2_50" + Lang] = strMetaKeywords;
                string strMetaDescription = null;
                strMetaDescription = context.Request.Form["MetaDescription"];
                if (strMetaDescription != null) changes["P1856_2_51" + Lang] = strMetaDescription;
                string strCreateTime = null;
                strCreateTime = context.Request.Form["CreateTime"];
                if (strCreateTime != null) changes["P1856_2_54"] = strCreateTime;
                string strUpdateTime = null;
                strUpdateTime = context.Request.Form["UpdateTime"];
                // UpdateTime is taken from the form only here. Add ignores any sent value and
                // stamps the current time itself.
                if (strUpdateTime != null) changes["P1856_2_57"] = strUpdateTime;
                string strHitCount = null;
                strHitCount = context.Request.Form["HitCount"];
                if (strHitCount != null) changes["P1856_2_58"] = strHitCount;
                string strUp = null;
                strUp = context.Request.Form["Up"];
                if (strUp != null) changes["P1856_2_61"] = strUp;
                string strDown = null;
                strDown = context.Request.Form["Down"];
                if (strDown != null) changes["P1856_2_62"] = strDown;
                string strIsRecommended = null;
                strIsRecommended = context.Request.Form["IsRecommended"];
                if (strIsRecommended != null) changes["P1856_2_66"] = strIsRecommended;
                string strIsHeld = null;
                strIsHeld = context.Request.Form["IsHeld"];
                if (strIsHeld != null) changes["P1856_2_67"] = strIsHeld;
                string strIsReleased = null;
                strIsReleased = context.Request.Form["IsReleased"];
                if (strIsReleased != null) changes["P1856_2_63"] = strIsReleased;
                string strIsDeleted = null;
                strIsDeleted = context.Request.Form["IsDeleted"];
                if (strIsDeleted != null) changes["P1856_2_64"] = strIsDeleted;
                string strSubInstanceID = null;
                strSubInstanceID = context.Request.Form["SubInstanceID"];
                if (strSubInstanceID != null) changes["P1856_2_242"] = strSubInstanceID;
                Modify(id, changes);
            }
            else if (operation == "Recycle")
            {
                // ID holds one or more inner ids joined by '|'. Empty pieces are skipped, so
                // "3|7|" recycles ids 3 and 7. A missing ID makes Split fail on null. A
                // non-numeric piece throws after the earlier pieces were already processed, and
                // those earlier changes stay in place.
                string strID = context.Request.QueryString["ID"];
                string[] items = strID.Split("|".ToCharArray());
                for (int i = 0; i < items.Length; i++)
                {
                    if (string.IsNullOrEmpty(items[i]))
                    {
                    }
                    else
                    {
                        Recycle(Convert.ToInt32(items[i]));
                    }
                }
            }
            else if (operation == "Recover")
            {
                // Same '|'-separated handling as Recycle. Each id goes through Recover, which sets
                // the flag that Recycle sets back to false.
                string strID = context.Request.QueryString["ID"];
                string[] items = strID.Split("|".ToCharArray());
                for (int i = 0; i < items.Length; i++)
                {
                    if (string.IsNullOrEmpty(items[i]))
                    {
                    }
                    else
                    {
                        Recover(Convert.ToInt32(items[i]));
                    }
                }
            }
            else if (operation == "Delete")
            {
                // Each id goes through Delete, which removes the record's local files and its
                // picture rows before the row itself. A failure on one id stops the loop, and the
                // ids before it stay deleted.
                string strID = context.Request.QueryString["ID"];
                string[] items = strID.Split("|".ToCharArray());
                for (int i = 0; i < items.Length; i++)
                {
                    if (string.IsNullOrEmpty(items[i]))
                    {
                    }
                    else
                    {
                        Delete(Convert.ToInt32(items[i]));
                    }
                }
            }
            else if (operation == "Release")
            {
                // Each id goes through Release, which sets the key that IsReleased maps to true.
                // UnRelease below sets it back to false.
                string strID = context.Request.QueryString["ID"];
                string[] items = strID.Split("|".ToCharArray());
                for (int i = 0; i < items.Length; i++)
                {
                    if (string.IsNullOrEmpty(items[i]))
                    {
                    }
                    else
                    {
                        Release(Convert.ToInt32(items[i]));
                    }
                }
            }
            else if (operation == "UnRelease")
            {
                string strID = context.Request.QueryString["ID"];
                string[] items = strID.Split("|".ToCharArray());
                for (int i = 0; i < items.Length; i++)
                {
                    if (string.IsNullOrEmpty(items[i]))
                    {
                    }
                    else
                    {
                        UnRelease(Convert.ToInt32(items[i]));
                    }
                }
            }
            else if (operation == "Recommend")
            {
                // Recommend and UnRecommend toggle the key that IsRecommended maps to, one id at a
                // time.
                string strID = context.Request.QueryString["ID"];
                string[] items = strID.Split("|".ToCharArray());
                for (int i = 0; i < items.Length; i++)
                {
                    if (string.IsNullOrEmpty(items[i]))
                    {
                    }
                    else
                    {
                        Recommend(Convert.ToInt32(items[i]));
                    }
                }
            }
            else if (operation == "UnRecommend")
            {
                string strID = context.Request.QueryString["ID"];
                string[] items = strID.Split("|".ToCharArray());
                for (int i = 0; i < items.Length; i++)
                {
                    if (string.IsNullOrEmpty(items[i]))
                    {
                    }
                    else
                    {
                        UnRecommend(Convert.ToInt32(items[i]));
                    }
                }
            }
            else if (operation == "Hold")
            {
                // Hold and UnHold toggle the key that IsHeld maps to, one id at a time.
                string strID = context.Request.QueryString["ID"];
                string[] items = strID.Split("|".ToCharArray());
                for (int i = 0; i < items.Length; i++)
                {
                    if (string.IsNullOrEmpty(items[i]))
                    {
                    }
                    else
                    {
                        Hold(Convert.ToInt32(items[i]));
                    }
                }
            }
            else if (operation == "UnHold")
            {
                string strID = context.Request.QueryString["ID"];
                string[] items = strID.Split("|".ToCharArray());
                for (int i = 0; i < items.Length; i++)
                {
                    if (string.IsNullOrEmpty(items[i]))
                    {
                    }
                    else
                    {
                        UnHold(Convert.ToInt32(items[i]));
                    }
                }
            }
            else if (operation == "MoveRecommend")
            {
                // From and To are inner ids passed unchanged to the data layer. A missing value
                // becomes 0 through Convert.ToInt32.
                int intFrom = Convert.ToInt32(context.Request.QueryString["From"]);
                int intTo = Convert.ToInt32(context.Request.QueryString["To"]);
                MoveRecommend(intFrom, intTo);
            }
            else if (operation == "MoveHold")
            {
                int intFrom = Convert.ToInt32(context.Request.QueryString["From"]);
                int intTo = Convert.ToInt32(context.Request.QueryString["To"]);
                MoveHold(intFrom, intTo);
            }
            else if (operation == "List")
            {
                string strPage = null;
                // -1 stands for an absent Page or PageSize and is handed to Dal.List as it is.
                // CreateAllThumbnail and Delete pass the same -1,-1 pair when they iterate the
                // rows they get back.
                int intPage = -1;
                strPage = context.Request.QueryString["Page"];
                if (strPage != null)
                    intPage = Convert.ToInt32(strPage);
                string strPageSize = null;
                int intPageSize = -1;
                strPageSize = context.Request.QueryString["PageSize"];
                if (strPageSize != null)
                    intPageSize = Convert.ToInt32(strPageSize);
                // Condition and Sort are taken from the query string and passed to List untouched.
                // This layer adds no quoting of its own.
                string strCondition = context.Request.QueryString["Condition"];
                string strSort = context.Request.QueryString["Sort"];
                result = List(intPage, intPageSize, strCondition, strSort);
            }
            else if (operation == "IncrementHitCount")
            {
                // The counter operations run with no right check here, unlike the state-changing
                // branches. They need only an inner id.
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                IncrementHitCount(id);
            }
            else if (operation == "IncrementUp")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                IncrementUp(id);
            }
            else if (operation == "IncrementDown")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                IncrementDown(id);
            }
            else if (operation == "GetHitCount")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = GetHitCount(id);
            }
            else if (operation == "GetUp")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = GetUp(id);
            }
            else if (operation == "GetDown")
            {
                int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                result = GetDown(id);
            }
            else if (operation == "GetInnerIDFromGuid")
            {
                // new Guid throws on a missing or malformed ID value, so callers must send Guid
                // text for this operation.
                Guid id = new Guid(context.Request.QueryString["ID"]);
                result = GetInnerIDFromGuid(id);
            }
            else if (operation == "Replace")
            {
                // Replace takes its three arguments from the form, not the query string.
                string strProperty = context.Request.Form["Property"];
                string strFrom = context.Request.Form["From"];
                string strTo = context.Request.Form["To"];
                Replace(strProperty, strFrom, strTo);
            }
            else if (operation == "CreateAllThumbnail")
            {
                CreateAllThumbnail();
            }
            else if (operation == "IsNoExist")
            {
                // IsNoExist returns true when a row with this number is found and false otherwise.
                string strNo = context.Request.QueryString["No"];
                result = IsNoExist(strNo);
            }
            else
            {
                throw new Exception("lang_header_param");
            }

            return result;
        }

        /// <summary>
        /// Routes an upload callback by the Operation query value to UploadPicture or
        /// UploadThumbnail. It forwards uploadFile by ref so the chosen method can rewrite the
        /// target path. Any other Operation throws lang_header_param.
        /// </summary>
        public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
        {
            string operation = HttpContext.Current.Request.QueryString["Operation"];

            if (operation == "UploadPicture")
                UploadPicture(fieldName, ref uploadFile, isLast);
            else if (operation == "UploadThumbnail")
                UploadThumbnail(fieldName, ref uploadFile, isLast);
            else
                throw new Exception("lang_header_param");
        }

        /// <summary>
        /// Queues page generation for the goods record named by id. Add passes the record Guid, and
        /// the other callers pass the inner int id, so Dal.Get is handed either form. Nothing
        /// happens unless the site setting P1810_1_371 converts to true. Each queued entry carries
        /// the same keys: the instance, an object type name, the language and four page values. The
        /// item dictionary is cleared and refilled before each generate.Add call.
        /// </summary>
        private void SmartUpdate(object id)
        {
            if (!Convert.ToBoolean(Manager.Site["P1810_1_371"])) return;

            using (CalbeRio.SystemModule.IGenerate generate = (CalbeRio.SystemModule.IGenerate)Manager.CreateObject("Generate", 0, Lang, false))
            {
                // Right checks are switched off on the data layer before the read. The flag is not
                // restored afterwards, so later Dal calls on this object also run with CheckRight
                // false there.
                Dal.CheckRight = false;
                // The row is read after the write that triggered this call, so the queued page
                // values are the ones just saved. Delete relies on this by calling SmartUpdate
                // before it removes the row.
                Dictionary<string, object> detail = Dal.Get(id);
                Dictionary<string, object> item = new Dictionary<string, object>();
                item["P1810_52_432"] = InstanceID;
                item["P1810_52_433"] = "Goods";
                item["P1810_52_434"] = Lang;
                item["P1810_52_435"] = detail["P1856_2_413"];
                item["P1810_52_436"] = detail["P1856_2_414"];
                item["P1810_52_437"] = detail["P1856_2_415"];
                item["P1810_52_438"] = detail["P1856_2_416"];
                // Once the setting is on, the goods entry is always queued, using the record's own
                // four page columns.
                generate.Add(item);

                // Whether a category entry is queued depends on P1856_2_417 being non-null. It
                // does not depend on P1856_2_27, the key that CategoryID fills.
                if (!Convert.IsDBNull(detail["P1856_2_417"]))
                {
                    item.Clear();
                    item["P1810_52_432"] = InstanceID;
                    item["P1810_52_433"] = "GoodsCategory";
                    item["P1810_52_434"] = Lang;
                    // The direct category's page values come from copies stored on the goods row,
                    // not from the category record itself.
                    item["P1810_52_435"] = detail["P1856_2_439"];
                    item["P1810_52_436"] = detail["P1856_2_418"];
                    item["P1810_52_437"] = detail["P1856_2_417"];
                    item["P1810_52_438"] = detail["P1856_2_419"];
                    generate.Add(item);

                    // The category object is created with checkRight false and is disposed when
                    // the walk ends.
                    using (IGoodsCategory category = (IGoodsCategory)Manager.CreateObject("GoodsCategory", InstanceID, Lang, false))
                    {
                        // Loads the category named by P1856_2_417 and then climbs the chain. While
                        // the current record's P1856_6_113 is not Guid.Empty, it loads that record
                        // and queues it. Example: the goods row points to A, A's P1856_6_113 names
                        // B, and B's is Guid.Empty. The loop then runs once and queues B. A was
                        // already queued above from the goods row's own copies.
                        Dictionary<string, object> ancestor = category.Get(detail["P1856_2_417"]);
                        while (!Guid.Empty.Equals(ancestor["P1856_6_113"]))
                        {
                            ancestor = category.Get(ancestor["P1856_6_113"]);
                            item.Clear();
                            item["P1810_52_432"] = InstanceID;
                            item["P1810_52_433"] = "GoodsCategory";
                            item["P1810_52_434"] = Lang;
                            item["P1810_52_435"] = ancestor["P1856_6_426"];
                            item["P1810_52_436"] = ancestor["P1856_6_427"];
                            item["P1810_52_437"] = ancestor["P1856_6_428"];
                            item["P1810_52_438"] = ancestor["P1856_6_429"];
                            generate.Add(item);
                        }
                    }
                }

                // A brand entry is queued only when P1856_2_29 holds a non-empty Guid. DBNull,
                // which Add and Modify store for an empty brand id, fails the is Guid test.
                if (detail["P1856_2_29"] is Guid && (Guid)detail["P1856_2_29"] != Guid.Empty)
                {
                    item.Clear();
                    item["P1810_52_432"] = InstanceID;
                    item["P1810_52_433"] = "Brand";
                    item["P1810_52_434"] = Lang;
                    item["P1810_52_435"] = detail["P1856_2_440"];
                    item["P1810_52_436"] = detail["P1856_2_421"];
                    item["P1810_52_437"] = detail["P1856_2_420"];
                    item["P1810_52_438"] = detail["P1856_2_422"];
                    generate.Add(item);
                }
            }
        }

        /// <summary>
        /// Maps a record Guid to its inner int id through the data layer, with no right check.
        /// </summary>
        public int GetInnerIDFromGuid(Guid guid)
        {
            return Dal.GetInnerIDFromGuid(guid);
        }

        /// <summary>
        /// Maps an inner id back to the record Guid through the data layer, with no right check.
        /// </summary>
        public Guid GetGuidFromInnerID(object id)
        {

            return Dal.GetGuidFromInnerID(id);
        }

        /// <summary>
        /// With right checks on, the id is first turned into a Guid, because ValidateRight takes a
        /// Guid. A Guid is used directly and anything else is looked up. The read itself is passed
        /// the id in its original form.
        /// </summary>
        public Dictionary<string, object> Get(object id)
        {
            if (CheckRight)
            {
                Guid idGuid;
                if (id is Guid) idGuid = (Guid)id;
                else idGuid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Get", idGuid);
            }

            return Dal.Get(id);
        }

        /// <summary>
        /// Normalizes the item in place, stamps the creator and the times, enforces the default
        /// sub-instance rule, writes the row and triggers SmartUpdate. It returns the record Guid.
        /// The caller's dictionary is changed: after the call it holds the Guid, DBNull for emptied
        /// fields and the stamped values.
        /// </summary>
        public Guid Add(Dictionary<string, object> item)
        {
            if (CheckRight)
            {
                ValidateRight("Add", Guid.Empty);
            }

            // Handles the record Guid key. A missing or empty value gets a fresh Guid, text is
            // parsed, and an existing Guid is kept. Text that is not a Guid throws FormatException
            // before anything is written.
            if (!item.ContainsKey("P1856_2_24") || item["P1856_2_24"].ToString() == string.Empty)
                item["P1856_2_24"] = Guid.NewGuid();
            else if (!(item["P1856_2_24"] is Guid))
                item["P1856_2_24"] = new Guid(item["P1856_2_24"].ToString());
            // Reference ids for category, brand and freight template treat both an empty string
            // and the text of Guid.Empty as no reference, and store DBNull. Any other text must
            // parse as a Guid or FormatException is thrown.
            if (item.ContainsKey("P1856_2_27"))
            {
                string strCategoryID = item["P1856_2_27"].ToString();
                if (strCategoryID == string.Empty || strCategoryID == Guid.Empty.ToString()) item["P1856_2_27"] = DBNull.Value;
                else item["P1856_2_27"] = new Guid(strCategoryID);
            }
            // Text columns that arrive empty or null are handed to the data layer as DBNull rather
            // than as empty strings. Convert.ToString first turns a null value into an empty
            // string, so null and empty are handled alike.
            if (item.ContainsKey("P1856_2_70" + Lang))
            {
                string strCategoryName = Convert.ToString(item["P1856_2_70" + Lang]);
                if (string.IsNullOrEmpty(strCategoryName)) item["P1856_2_70" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1856_2_439"))
            {
                string strCategoryPageGenerate = Convert.ToString(item["P1856_2_439"]);
                if (string.IsNullOrEmpty(strCategoryPageGenerate)) item["P1856_2_439"] = DBNull.Value;
            }
            if (item.ContainsKey("P1856_2_418"))
            {
                string strCategoryPageTemplate = Convert.ToString(item["P1856_2_418"]);
                if (string.IsNullOrEmpty(strCategoryPageTemplate)) item["P1856_2_418"] = DBNull.Value;
            }
            if (item.ContainsKey("P1856_2_417"))
            {
                string strCategoryPageID = Convert.ToString(item["P1856_2_417"]);
                if (string.IsNullOrEmpty(strCategoryPageID)) item["P1856_2_417"] = DBNull.Value;
            }
            if (item.ContainsKey("P1856_2_419"))
            {
                string strCategoryPageExtension = Convert.ToString(item["P1856_2_419"]);
                if (string.IsNullOrEmpty(strCategoryPageExtension)) item["P1856_2_419"] = DBNull.Value;
            }
            if (item.ContainsKey("P1856_2_29"))
            {
                string strBrandID = item["P1856_2_29"].ToString();
                if (strBrandID == string.Empty || strBrandID == Guid.Empty.ToString()) item["P1856_2_29"] = DBNull.Value;
                else item["P1856_2_29"] = new Guid(strBrandID);
            }
            if (item.ContainsKey("P1856_2_72" + Lang))
            {
                string strBrandName = Convert.ToString(item["P1856_2_72" + Lang]);
                if (string.IsNullOrEmpty(strBrandName)) item["P1856_2_72" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1856_2_440"))
            {
                string strBrandPageGenerate = Convert.ToString(item["P1856_2_440"]);
                if (string.IsNullOrEmpty(strBrandPageGenerate)) item["P1856_2_440"] = DBNull.Value;
            }
            if (item.ContainsKey("P1856_2_421"))
            {
                string strBrandPageTemplate = Convert.ToString(item["P1856_2_421"]);
                if (string.IsNullOrEmpty(strBrandPageTemplate)) item["P1856_2_421"] = DBNull.Value;
            }
            if (item.ContainsKey("P1856_2_420"))
            {
                string strBrandPageID = Convert.ToString(item["P1856_2_420"]);
                if (string.IsNullOrEmpty(strBrandPageID)) item["P1856_2_420"] = DBNull.Value;
            }
            if (item.ContainsKey("P1856_2_422"))
            {
                string strBrandPageExtension = Convert.ToString(item["P1856_2_422"]);
                if (string.IsNullOrEmpty(strBrandPageExtension)) item["P1856_2_422"] = DBNull.Value;
            }
            if (item.ContainsKey("P1856_2_345"))
            {
                string strFreightTemplateID = item["P1856_2_345"].ToString();
                if (strFreightTemplateID == string.Empty || strFreightTemplateID == Guid.Empty.ToString()) item["P1856_2_345"] = DBNull.Value;
                else item["P1856_2_345"] = new Guid(strFreightTemplateID);
            }
            if (item.ContainsKey("P1856_2_45" + Lang))
            {
                string strDescription = Convert.ToString(item["P1856_2_45" + Lang]);
                if (string.IsNullOrEmpty(strDescription)) item["P1856_2_45" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1856_2_445" + Lang))
            {
                string strProperty = Convert.ToString(item["P1856_2_445" + Lang]);
                if (string.IsNullOrEmpty(strProperty)) item["P1856_2_445" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1856_2_446" + Lang))
            {
                string strSpec = Convert.ToString(item["P1856_2_446" + Lang]);
                if (string.IsNullOrEmpty(strSpec)) item["P1856_2_446" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1856_2_50" + Lang))
            {
                string strMetaKeywords = Convert.ToString(item["P1856_2_50" + Lang]);
                if (string.IsNullOrEmpty(strMetaKeywords)) item["P1856_2_50" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1856_2_51" + Lang))
            {
                string strMetaDescription = Convert.ToString(item["P1856_2_51" + Lang]);
                if (string.IsNullOrEmpty(strMetaDescription)) item["P1856_2_51" + Lang] = DBNull.Value;
            }
            if (item.ContainsKey("P1856_2_413"))
            {
                string strPageGenerate = Convert.ToString(item["P1856_2_413"]);
                if (string.IsNullOrEmpty(strPageGenerate)) item["P1856_2_413"] = DBNull.Value;
            }
            if (item.ContainsKey("P1856_2_414"))
            {
                string strPageTemplate = Convert.ToString(item["P1856_2_414"]);
                if (string.IsNullOrEmpty(strPageTemplate)) item["P1856_2_414"] = DBNull.Value;
            }
            // The page id defaults to the string form of the record Guid when it is missing or
            // empty, so the insert always carries a page id. Modify falls back to the inner int id
            // instead.
            if (!item.ContainsKey("P1856_2_415") || string.IsNullOrEmpty(Convert.ToString(item["P1856_2_415"])))
            {
                item["P1856_2_415"] = item["P1856_2_24"].ToString();
            }
            if (item.ContainsKey("P1856_2_416"))
            {
                string strPageExtension = Convert.ToString(item["P1856_2_416"]);
                if (string.IsNullOrEmpty(strPageExtension)) item["P1856_2_416"] = DBNull.Value;
            }

            // When Manager.User is not null, the creator name and creator id columns are filled
            // from it. The user ID must parse as a Guid.
            Dictionary<string, string> user = Manager.User;
            if (user != null)
            {
                item["P1856_2_52"] = user["Name"];
                item["P1856_2_53"] = new Guid(user["ID"]);
            }
            // CreateTime defaults to now. P1856_2_57 is always set to now on Add, overriding any
            // value the caller supplied.
            if (item.ContainsKey("P1856_2_54")) item["P1856_2_54"] = Convert.ToDateTime(item["P1856_2_54"]);
            else item["P1856_2_54"] = DateTime.Now;
            item["P1856_2_57"] = DateTime.Now;

            // The sub-instance rule applies only when both conditions hold. The user's Namespace
            // must differ from CalbeRio.SystemModule, and the instance row selected by P1810_3_56
            // must have P1810_3_452 true. Select must return at least one row, or indexing [0]
            // throws.
            if (user != null && user["Namespace"] != "CalbeRio.SystemModule" && Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
            {
                // Without a default sub-instance for this instance, the add is refused. The
                // exception carries the user name under Data key 1 and the instance number under
                // Data key 2. For instance 5, the user entry looked up is DefaultSubInstanceIDOf5.
                if (!user.ContainsKey("DefaultSubInstanceIDOf" + InstanceID))
                {
                    Exception ex = new Exception("lang_no_default_sub_instance");
                    ex.Data.Add(1, user["Name"]);
                    ex.Data.Add(2, InstanceID);
                    throw ex;
                }
                // This replaces any sub-instance the caller sent in the item.
                item["P1856_2_242"] = new Guid(user["DefaultSubInstanceIDOf" + InstanceID]);
            }

            Dal.Add(item);
            // SmartUpdate runs after the insert and is given the Guid, since the inner id is never
            // read in this method.
            SmartUpdate(item["P1856_2_24"]);
            return (Guid)item["P1856_2_24"];
        }

        /// <summary>
        /// Applies the same normalization as Add, but only to the keys present in changes. It then
        /// stamps the modifier, writes through Dal.Modify and calls SmartUpdate with the inner id.
        /// It neither creates the record Guid key nor stamps P1856_2_57 with the current time.
        /// </summary>
        public void Modify(int id, Dictionary<string, object> changes)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Modify", guid);
            }

            if (changes.ContainsKey("P1856_2_27"))
            {
                string strCategoryID = changes["P1856_2_27"].ToString();
                if (strCategoryID == string.Empty || strCategoryID == Guid.Empty.ToString()) changes["P1856_2_27"] = DBNull.Value;
                else changes["P1856_2_27"] = new Guid(strCategoryID);
            }
            if (changes.ContainsKey("P1856_2_70" + Lang))
            {
                string strCategoryName = Convert.ToString(changes["P1856_2_70" + Lang]);
                if (string.IsNullOrEmpty(strCategoryName)) changes["P1856_2_70" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1856_2_439"))
            {
                string strCategoryPageGenerate = Convert.ToString(changes["P1856_2_439"]);
                if (string.IsNullOrEmpty(strCategoryPageGenerate)) changes["P1856_2_439"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1856_2_418"))
            {
                string strCategoryPageTemplate = Convert.ToString(changes["P1856_2_418"]);
                if (string.IsNullOrEmpty(strCategoryPageTemplate)) changes["P1856_2_418"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1856_2_417"))
            {
                string strCategoryPageID = Convert.ToString(changes["P1856_2_417"]);
                if (string.IsNullOrEmpty(strCategoryPageID)) changes["P1856_2_417"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1856_2_419"))
            {
                string strCategoryPageExtension = Convert.ToString(changes["P1856_2_419"]);
                if (string.IsNullOrEmpty(strCategoryPageExtension)) changes["P1856_2_419"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1856_2_29"))
            {
                string strBrandID = changes["P1856_2_29"].ToString();
                if (strBrandID == string.Empty || strBrandID == Guid.Empty.ToString()) changes["P1856_2_29"] = DBNull.Value;
                else changes["P1856_2_29"] = new Guid(strBrandID);
            }
            if (changes.ContainsKey("P1856_2_72" + Lang))
            {
                string strBrandName = Convert.ToString(changes["P1856_2_72" + Lang]);
                if (string.IsNullOrEmpty(strBrandName)) changes["P1856_2_72" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1856_2_440"))
            {
                string strBrandPageGenerate = Convert.ToString(changes["P1856_2_440"]);
                if (string.IsNullOrEmpty(strBrandPageGenerate)) changes["P1856_2_440"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1856_2_421"))
            {
                string strBrandPageTemplate = Convert.ToString(changes["P1856_2_421"]);
                if (string.IsNullOrEmpty(strBrandPageTemplate)) changes["P1856_2_421"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1856_2_420"))
            {
                string strBrandPageID = Convert.ToString(changes["P1856_2_420"]);
                if (string.IsNullOrEmpty(strBrandPageID)) changes["P1856_2_420"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1856_2_422"))
            {
                string strBrandPageExtension = Convert.ToString(changes["P1856_2_422"]);
                if (string.IsNullOrEmpty(strBrandPageExtension)) changes["P1856_2_422"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1856_2_345"))
            {
                string strFreightTemplateID = changes["P1856_2_345"].ToString();
                if (strFreightTemplateID == string.Empty || strFreightTemplateID == Guid.Empty.ToString()) changes["P1856_2_345"] = DBNull.Value;
                else changes["P1856_2_345"] = new Guid(strFreightTemplateID);
            }
            if (changes.ContainsKey("P1856_2_45" + Lang))
            {
                string strDescription = Convert.ToString(changes["P1856_2_45" + Lang]);
                if (string.IsNullOrEmpty(strDescription)) changes["P1856_2_45" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1856_2_445" + Lang))
            {
                string strProperty = Convert.ToString(changes["P1856_2_445" + Lang]);
                if (string.IsNullOrEmpty(strProperty)) changes["P1856_2_445" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1856_2_446" + Lang))
            {
                string strSpec = Convert.ToString(changes["P1856_2_446" + Lang]);
                if (string.IsNullOrEmpty(strSpec)) changes["P1856_2_446" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1856_2_50" + Lang))
            {
                string strMetaKeywords = Convert.ToString(changes["P1856_2_50" + Lang]);
                if (string.IsNullOrEmpty(strMetaKeywords)) changes["P1856_2_50" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1856_2_51" + Lang))
            {
                string strMetaDescription = Convert.ToString(changes["P1856_2_51" + Lang]);
                if (string.IsNullOrEmpty(strMetaDescription)) changes["P1856_2_51" + Lang] = DBNull.Value;
            }
            if (changes.ContainsKey("P1856_2_413"))
            {
                string strPageGenerate = Convert.ToString(changes["P1856_2_413"]);
                if (string.IsNullOrEmpty(strPageGenerate)) changes["P1856_2_413"] = DBNull.Value;
            }
            if (changes.ContainsKey("P1856_2_414"))
            {
                string strPageTemplate = Convert.ToString(changes["P1856_2_414"]);
                if (string.IsNullOrEmpty(strPageTemplate)) changes["P1856_2_414"] = DBNull.Value;
            }
            // An empty page id is replaced by the inner int id here, whereas Add uses the Guid
            // string. A page id absent from changes stays absent.
            if (changes.ContainsKey("P1856_2_415"))
            {
                string strPageID = Convert.ToString(changes["P1856_2_415"]);
                if (string.IsNullOrEmpty(strPageID)) changes["P1856_2_415"] = id;
            }
            if (changes.ContainsKey("P1856_2_416"))
            {
                string strPageExtension = Convert.ToString(changes["P1856_2_416"]);
                if (string.IsNullOrEmpty(strPageExtension)) changes["P1856_2_416"] = DBNull.Value;
            }

            // Modifier name and id are stamped whenever a user is present, even when changes is
            // otherwise empty.
            Dictionary<string, string> user = Manager.User;
            if (user != null)
            {
                changes["P1856_2_55"] = user["Name"];
                changes["P1856_2_56"] = new Guid(user["ID"]);
            }
            // A supplied P1856_2_57 is converted to DateTime. When it is absent, nothing sets it
            // in this method.
            if (changes.ContainsKey("P1856_2_57")) changes["P1856_2_57"] = Convert.ToDateTime(changes["P1856_2_57"]);

            Dal.Modify(id, changes);
            SmartUpdate(id);
        }

        /// <summary>
        /// Removes the record's local picture and thumbnail files and deletes each of its extra
        /// picture rows, which removes their files too. It then queues page regeneration and
        /// finally deletes the goods row.
        /// </summary>
        public void Delete(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Delete", guid);
            }

            // Get repeats a right check under the Get operation when checks are on, so
            // ValidateRight is called for both Delete and Get.
            Dictionary<string, object> detail = Get(id);

            string thumbFileName = detail["P1856_2_43"].ToString();
            if (thumbFileName.StartsWith("/") && File.Exists(Manager.MapPath(thumbFileName)))
            {
                File.Delete(Manager.MapPath(thumbFileName));
            }

            string rawFileName = detail["P1856_2_42"].ToString();
            if (rawFileName.StartsWith("/") && File.Exists(Manager.MapPath(rawFileName)))
            {
                File.Delete(Manager.MapPath(rawFileName));
            }

            // The pictures object is created with checkRight false and is disposed after its rows
            // are removed.
            using (ElleRex.GoodsModule.Goods.IPictures pictures = (ElleRex.GoodsModule.Goods.IPictures)Manager.CreateObject("Goods.Pictures", InstanceID, Lang, false))
            {
                // Rows are matched where P1856_29_22 equals this goods Guid; Pictures.Add fills
                // that key from the GoodsID form field. Each row is deleted by its inner id
                // P1856_29_21.
                DataTable tblPictures = pictures.List(-1, -1, "P1856_29_22=" + detail["P1856_2_24"], null);
                foreach (DataRow dr in tblPictures.Rows)
                {
                    pictures.Delete(Convert.ToInt32(dr["P1856_29_21"]));
                }
            }

            // SmartUpdate has to run before Dal.Delete, because it reads the row to build its
            // queue entries.
            SmartUpdate(id);
            Dal.Delete(id);
        }

        /// <summary>
        /// Sets the key that IsDeleted maps to true by calling Dal.Modify directly, so no modifier
        /// stamp is added, and then refreshes pages. Recover sets the key back to false the same
        /// way.
        /// </summary>
        public void Recycle(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recycle", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1856_2_64"] = true;

            Dal.Modify(id, changes);
            SmartUpdate(id);
        }

        public void Recover(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recover", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1856_2_64"] = false;

            Dal.Modify(id, changes);
            SmartUpdate(id);
        }

        /// <summary>
        /// Release and UnRelease write only the key that IsReleased maps to, through Dal.Modify
        /// directly. Each then calls SmartUpdate for that record.
        /// </summary>
        public void Release(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Release", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1856_2_63"] = true;

            Dal.Modify(id, changes);
            SmartUpdate(id);
        }

        public void UnRelease(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnRelease", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1856_2_63"] = false;

            Dal.Modify(id, changes);
            SmartUpdate(id);
        }

        /// <summary>
        /// Recommend and UnRecommend write only the key that IsRecommended maps to, then refresh
        /// that record's pages.
        /// </summary>
        public void Recommend(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Recommend", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1856_2_66"] = true;

            Dal.Modify(id, changes);
            SmartUpdate(id);
        }

        public void UnRecommend(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnRecommend", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1856_2_66"] = false;

            Dal.Modify(id, changes);
            SmartUpdate(id);
        }

        /// <summary>
        /// Hold and UnHold write only the key that IsHeld maps to, then refresh that record's
        /// pages.
        /// </summary>
        public void Hold(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("Hold", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1856_2_67"] = true;

            Dal.Modify(id, changes);
            SmartUpdate(id);
        }

        public void UnHold(int id)
        {
            if (CheckRight)
            {
                Guid guid = Dal.GetGuidFromInnerID(id);
                ValidateRight("UnHold", guid);
            }

            Dictionary<string, object> changes = new Dictionary<string, object>();
            changes["P1856_2_67"] = false;

            Dal.Modify(id, changes);
            SmartUpdate(id);
        }

        /// <summary>
        /// The right is checked against Guid.Empty because the move is not tied to one record's
        /// right. Only the from record gets SmartUpdate; the to record is not refreshed here.
        /// </summary>
        public void MoveRecommend(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("MoveRecommend", Guid.Empty);
            }

            Dal.MoveRecommend(from, to);
            SmartUpdate(from);
        }

        /// <summary>
        /// Same pattern as MoveRecommend for the held ordering: the data layer does the move, and
        /// only the from record is refreshed.
        /// </summary>
        public void MoveHold(int from, int to)
        {
            if (CheckRight)
            {
                ValidateRight("MoveHold", Guid.Empty);
            }

            Dal.MoveHold(from, to);
            SmartUpdate(from);
        }

        /// <summary>
        /// Checks the List right and returns the data layer's table for the given page, page size,
        /// condition and sort.
        /// </summary>
        public DataTable List(int page, int pageSize, string condition, string sort)
        {
            if (CheckRight)
            {
                ValidateRight("List", Guid.Empty);
            }

            return Dal.List(page, pageSize, condition, sort);
        }

        /// <summary>
        /// Counts rows matching condition, with no right check.
        /// </summary>
        public int GetRecordCount(string condition)
        {
            return Dal.GetRecordCount(condition);
        }

        /// <summary>
        /// Two-mode upload handler for the main picture of the record named by the ID query value.
        /// With isLast false it only decides where the file goes and writes that path back into
        /// uploadFile. With isLast true, uploadFile must name an already saved file, since it is
        /// opened as a Bitmap. The old picture is then removed, an optional thumbnail is built, an
        /// optional watermark is applied, and the new paths are written.
        /// </summary>
        public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                ValidateRight("UploadPicture", Guid.Empty);
            }

            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);
            Dictionary<string, string> basicSettings = null;

            // Basic settings are read on every call. The code below uses P1856_1_1 and P1856_1_2
            // as thumbnail width and height, P1856_1_4 as the thumbnail folder and P1856_1_5 as
            // the picture folder.
            using (InstanceConfig config = new InstanceConfig(InstanceID, Lang, false, null))
            {
                basicSettings = config.GetBasicSettings();
            }

            if (isLast)
            {
                Dictionary<string, object> detail = Dal.Get(id);

                string strOldFileName = detail["P1856_2_42"].ToString();
                // The old file is deleted only when its path differs from the new one (ignoring
                // case), starts with '/' and exists on disk. Uploading again to the same name
                // therefore keeps the new file.
                if (!strOldFileName.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && strOldFileName.StartsWith("/") && File.Exists(Manager.MapPath(strOldFileName)))
                    File.Delete(Manager.MapPath(strOldFileName));

                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1856_2_42"] = uploadFile;

                string strFullFileName = Manager.MapPath(uploadFile);
                // MakeThumbnail, AddWaterMark and UploadFileNameBySystem are read with
                // Convert.ToBoolean. A missing flag means false, and text other than true or false
                // throws FormatException.
                if (Convert.ToBoolean(request.QueryString["MakeThumbnail"]))
                {
                    int intThumbWidth = Convert.ToInt32(basicSettings["P1856_1_1"]);
                    int intThumbHeight = Convert.ToInt32(basicSettings["P1856_1_2"]);
                    string strFileName = Path.GetFileName(uploadFile);
                    // The folder setting is stripped of trailing slashes and given exactly one, so
                    // "/upload/thumb" and "/upload/thumb/" both become "/upload/thumb/".
                    string strPath = basicSettings["P1856_1_4"].TrimEnd("/".ToCharArray()) + "/";
                    Manager.MakeSureFolderExist(Manager.MapPath(strPath));

                    // The thumbnail keeps the picture's file name but sits in the thumbnail
                    // folder. The old thumbnail is removed unless it is that same path.
                    strOldFileName = detail["P1856_2_43"].ToString();
                    if (!strOldFileName.Equals(strPath + strFileName, StringComparison.InvariantCultureIgnoreCase) && strOldFileName.StartsWith("/") && File.Exists(Manager.MapPath(strOldFileName)))
                        File.Delete(Manager.MapPath(strOldFileName));

                    // The whole source image is scaled into a fixed width by height box, and its
                    // aspect ratio is not kept. With a 200 by 200 setting, an 800 by 600 picture
                    // becomes a 200 by 200 image squeezed more horizontally than vertically.
                    // Disposing oldImage before the watermark step releases the lock GDI+ holds on
                    // the source file.
                    Bitmap oldImage = new Bitmap(strFullFileName);
                    Bitmap newImage = new Bitmap(intThumbWidth, intThumbHeight);
                    Graphics graphics = Graphics.FromImage(newImage);
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(oldImage, new Rectangle(0, 0, intThumbWidth, intThumbHeight), new Rectangle(0, 0, oldImage.Width, oldImage.Height), GraphicsUnit.Pixel);
                    graphics.Flush();
                    graphics.Dispose();
                    oldImage.Dispose();
                    newImage.Save(Manager.MapPath(strPath + strFileName));
                    newImage.Dispose();
                    changes["P1856_2_43"] = strPath + strFileName;
                }
                // The watermark is applied to the full picture after the thumbnail has been drawn
                // from it, so the thumbnail carries no watermark.
                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                    Manager.AddWaterMark(strFullFileName, Lang);

                // The changes go straight to Dal.Modify rather than through Modify, so no modifier
                // stamp or empty-to-DBNull handling is applied.
                Dal.Modify(id, changes);
                SmartUpdate(id);
            }
            else
            {
                // In the non-last call the target goes into the picture folder P1856_1_5. With
                // UploadFileNameBySystem, the name is built from the inner id, an underscore, a
                // 14-digit yyyyMMddHHmmss timestamp and the client's extension. For example, id 12
                // and photo.jpg give 12_, then the timestamp, then .jpg. Without that flag, the
                // client name is appended to the folder as it is.
                string strPath = basicSettings["P1856_1_5"].TrimEnd("/".ToCharArray()) + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(strPath));

                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                    uploadFile = strPath + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                else
                    uploadFile = strPath + uploadFile;
            }
        }

        /// <summary>
        /// Same two-mode scheme as UploadPicture, for a thumbnail supplied directly. The non-last
        /// call places it in the thumbnail folder. The last call removes the old thumbnail file,
        /// optionally watermarks the new thumbnail itself and stores its path, then refreshes
        /// pages.
        /// </summary>
        public void UploadThumbnail(string fieldName, ref string uploadFile, bool isLast)
        {
            if (CheckRight)
            {
                ValidateRight("UploadThumbnail", Guid.Empty);
            }

            HttpRequest request = HttpContext.Current.Request;
            int id = Convert.ToInt32(request.QueryString["ID"]);

            if (isLast)
            {
                Dictionary<string, object> detail = Dal.Get(id);
                string strOldFileName = detail["P1856_2_43"].ToString();
                if (!strOldFileName.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && strOldFileName.StartsWith("/") && File.Exists(Manager.MapPath(strOldFileName)))
                    File.Delete(Manager.MapPath(strOldFileName));

                if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                    Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);

                Dictionary<string, object> changes = new Dictionary<string, object>();
                changes["P1856_2_43"] = uploadFile;
                Dal.Modify(id, changes);
                SmartUpdate(id);
            }
            else
            {
                // Settings are read only in the non-last call, because the last call needs no
                // folder and no size.
                Dictionary<string, string> basicSettings = null;

                using (InstanceConfig config = new InstanceConfig(InstanceID, Lang, false, null))
                {
                    basicSettings = config.GetBasicSettings();
                }
                string strPath = basicSettings["P1856_1_4"].TrimEnd("/".ToCharArray()) + "/";
                Manager.MakeSureFolderExist(Manager.MapPath(strPath));

                if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                    uploadFile = strPath + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                else
                    uploadFile = strPath + uploadFile;
            }
        }

        /// <summary>
        /// Counter updates and reads go straight to the data layer, with no right check and no
        /// SmartUpdate.
        /// </summary>
        public void IncrementHitCount(int id)
        {
            Dal.IncrementHitCount(id);
        }

        public void IncrementUp(int id)
        {
            Dal.IncrementUp(id);
        }

        public void IncrementDown(int id)
        {
            Dal.IncrementDown(id);
        }

        public int GetHitCount(int id)
        {
            return Dal.GetHitCount(id);
        }

        public int GetUp(int id)
        {
            return Dal.GetUp(id);
        }

        public int GetDown(int id)
        {
            return Dal.GetDown(id);
        }

        /// <summary>
        /// Checks the Replace right and passes the property name and the from and to texts to the
        /// data layer.
        /// </summary>
        public void Replace(string property, string from, string to)
        {
            if (CheckRight)
            {
                ValidateRight("Replace", Guid.Empty);
            }

            Dal.Replace(property, from, to);
        }

        public void CreateAllThumbnail()
        {
            if (CheckRight)
            {
                ValidateRight("CreateAllThumbnail", Guid.Empty);
            }

            int intThumbWidth;
            int intThumbHeight;
            Dictionary<string, string> basicSettings = null;
            using (InstanceConfig config = new InstanceConfig(InstanceID, Lang, false, null))
            {
                basicSettings = config.GetBasicSettings();
                intThumbWidth = Convert.ToInt32(basicSettings["P1856_1_1"]);
                intThumbHeight = Convert.ToInt32(basicSettings["P1856_1_2"]);
            }
            string strPath = basicSettings["P1856_1_4"].TrimEnd("/".ToCharArray()) + "/";
            Manager.MakeSureFolderExist(Manager.MapPath(strPath));

            // One dictionary is reused for each row's single-key update; it is cleared before each
            // use.
            Dictionary<string, object> item = new Dictionary<string, object>();
            DataTable dt = Dal.List(-1, -1, null, null);
            foreach (DataRow dr in dt.Rows)
            {
                string strSrcFile = dr["P1856_2_42"].ToString();
                // Rows whose picture is not an existing local '/' path are skipped and keep their
                // current thumbnail value.
                if (!strSrcFile.StartsWith("/") || !File.Exists(Manager.MapPath(strSrcFile)))
                {
                    continue;
                }

                string strOldFileName = dr["P1856_2_43"].ToString();
                if (strOldFileName.StartsWith("http://")) continue;
                if (strOldFileName.StartsWith("/") && File.Exists(Manager.MapPath(strOldFileName)))
                    File.Delete(Manager.MapPath(strOldFileName));

                // The inner id column must hold an int, because the cast unboxes it directly.
                int intID = (int)dr["P1856_2_25"];
                string strDestFile = strPath + Path.GetFileName(strSrcFile);
                item.Clear();
                item["P1856_2_43"] = strDestFile;
                // The row is pointed at the new thumbnail path before the image is drawn. A
                // failure while drawing or saving therefore leaves the row naming a file that may
                // not have been written.
                Dal.Modify(intID, item);

                Bitmap oldImage = new Bitmap(Manager.MapPath(strSrcFile));
                Bitmap newImage = new Bitmap(intThumbWidth, intThumbHeight);
                Graphics graphics = Graphics.FromImage(newImage);
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(oldImage, new Rectangle(0, 0, intThumbWidth, intThumbHeight), new Rectangle(0, 0, oldImage.Width, oldImage.Height), GraphicsUnit.Pixel);
                graphics.Dispose();
                oldImage.Dispose();
                newImage.Save(Manager.MapPath(strDestFile));
                newImage.Dispose();
            }

            // Picture-row thumbnails use the same size settings but go to the more/ subfolder, the
            // same folder Pictures.UploadPicture uses.
            strPath += "more/";
            Manager.MakeSureFolderExist(Manager.MapPath(strPath));
            // The pictures object is created with checkRight false and is disposed after the loop.
            using (ElleRex.GoodsModule.Goods.IPictures pictures = (ElleRex.GoodsModule.Goods.IPictures)Manager.CreateObject("Goods.Pictures", InstanceID, Lang, false))
            {
                dt = pictures.List(-1, -1, null, null);
                foreach (DataRow dr in dt.Rows)
                {
                    string strSrcFile = dr["P1856_29_23"].ToString();
                    if (!strSrcFile.StartsWith("/") || !File.Exists(Manager.MapPath(strSrcFile)))
                    {
                        continue;
                    }

                    string strOldFileName = dr["P1856_29_444"].ToString();
                    if (strOldFileName.StartsWith("http://")) continue;
                    if (strOldFileName.StartsWith("/") && File.Exists(Manager.MapPath(strOldFileName)))
                        File.Delete(Manager.MapPath(strOldFileName));

                    int intID = (int)dr["P1856_29_21"];
                    string strDestFile = strPath + Path.GetFileName(strSrcFile);
                    item.Clear();
                    item["P1856_29_444"] = strDestFile;
                    // The update goes through pictures.Modify, so an empty value there would
                    // become DBNull.
                    pictures.Modify(intID, item);

                    Bitmap oldImage = new Bitmap(Manager.MapPath(strSrcFile));
                    Bitmap newImage = new Bitmap(intThumbWidth, intThumbHeight);
                    Graphics graphics = Graphics.FromImage(newImage);
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(oldImage, new Rectangle(0, 0, intThumbWidth, intThumbHeight), new Rectangle(0, 0, oldImage.Width, oldImage.Height), GraphicsUnit.Pixel);
                    graphics.Flush();
                    graphics.Dispose();
                    oldImage.Dispose();
                    newImage.Save(Manager.MapPath(strDestFile));
                    newImage.Dispose();
                }
            }
        }

        /// <summary>
        /// Looks up one row whose P1856_2_26, the key the No form field fills, equals no. Single
        /// quotes in no are doubled before it is placed inside the quoted condition, so a'b becomes
        /// a''b. It returns true when such a row exists and false when none does. A null no throws.
        /// CheckRight is set to false on this object first, and it stays false for later calls.
        /// </summary>
        public bool IsNoExist(string no)
        {
            CheckRight = false;
            DataTable dt = Dal.List(1, 1, "P1856_2_26='" + no.Replace("'", "''") + "'", null);
            if (dt.Rows.Count == 0) return false;

            return true;
        }

        /// <summary>
        /// Typed view of DalBase as the goods data interface; every data call in this class goes
        /// through this cast.
        /// </summary>
        private ElleRex.GoodsModule.Dal.IGoods Dal
        {
            get
            {
                return (ElleRex.GoodsModule.Dal.IGoods)DalBase;
            }
        }

        #region IObject Members
        /// <summary>
        /// Explicit IObject.Manager implementation that forwards to the Manager property. Setting
        /// it through the interface changes the same value this class uses.
        /// </summary>
        CalbeRio.IManager CalbeRio.IObject.Manager
        {
            get
            {
                return this.Manager;
            }
            set
            {
                this.Manager = value;
            }
        }
        #endregion

        /// <summary>
        /// Extra pictures attached to a goods record through the goods Guid in P1856_29_22. The
        /// request and upload pattern matches Goods, but nothing here calls SmartUpdate, and files
        /// are kept in more/ subfolders.
        /// </summary>
        public class Pictures : DbObjectBase, ElleRex.GoodsModule.Goods.IPictures
        {
            public Pictures(int instanceID, string lang, bool checkRight, string database)
                : base(instanceID, lang, checkRight, database)
            {
            }

            /// <summary>
            /// Handles Add, Modify, Delete, List and GetInnerIDFromGuid. Any other Operation,
            /// including none, throws lang_header_param.
            /// </summary>
            public override object ExecuteService(HttpContext context)
            {
                object result = null;
                string operation = context.Request.QueryString["Operation"];

                if (operation == "Add")
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    // GoodsID, URL and Thumbnail are always set, so Add receives null for any of
                    // them that is missing from the form.
                    item["P1856_29_22"] = context.Request.Form["GoodsID"];
                    string strSpecOptionID = context.Request.Form["SpecOptionID"];
                    if (strSpecOptionID != null) item["P1856_29_423"] = strSpecOptionID;
                    item["P1856_29_23"] = context.Request.Form["URL"];
                    item["P1856_29_444"] = context.Request.Form["Thumbnail"];
                    string strSubInstanceID = context.Request.Form["SubInstanceID"];
                    if (strSubInstanceID != null) item["P1856_29_243"] = strSubInstanceID;
                    result = Add(item);
                }
                else if (operation == "Modify")
                {
                    int id = Convert.ToInt32(context.Request.QueryString["ID"]);
                    Dictionary<string, object> changes = new Dictionary<string, object>();
                    // URL and Thumbnail are always written. An absent form field arrives as null
                    // and Modify turns it into DBNull, which clears that column.
                    changes["P1856_29_23"] = context.Request.Form["URL"];
                    changes["P1856_29_444"] = context.Request.Form["Thumbnail"];
                    Modify(id, changes);
                }
                else if (operation == "Delete")
                {
                    // Same '|'-separated id list as Goods: empty pieces are skipped, and each id
                    // is deleted along with its local files.
                    string strID = context.Request.QueryString["ID"];
                    string[] items = strID.Split("|".ToCharArray());
                    for (int i = 0; i < items.Length; i++)
                    {
                        if (string.IsNullOrEmpty(items[i]))
                        {
                        }
                        else
                        {
                            Delete(Convert.ToInt32(items[i]));
                        }
                    }
                }
                else if (operation == "List")
                {
                    string strPage = null;
                    int intPage = -1;
                    strPage = context.Request.QueryString["Page"];
                    if (strPage != null)
                        intPage = Convert.ToInt32(strPage);
                    string strPageSize = null;
                    int intPageSize = -1;
                    strPageSize = context.Request.QueryString["PageSize"];
                    if (strPageSize != null)
                        intPageSize = Convert.ToInt32(strPageSize);
                    string strCondition = context.Request.QueryString["Condition"];
                    string strSort = context.Request.QueryString["Sort"];
                    result = List(intPage, intPageSize, strCondition, strSort);
                }
                else if (operation == "GetInnerIDFromGuid")
                {
                    Guid id = new Guid(context.Request.QueryString["ID"]);
                    result = GetInnerIDFromGuid(id);
                }
                else
                {
                    throw new Exception("lang_header_param");
                }

                return result;
            }

            /// <summary>
            /// Routes the upload callback to this class's own UploadPicture or UploadThumbnail by
            /// the Operation query value.
            /// </summary>
            public override void AliUpload(string fieldName, ref string uploadFile, bool isLast)
            {
                string operation = HttpContext.Current.Request.QueryString["Operation"];

                if (operation == "UploadPicture")
                    UploadPicture(fieldName, ref uploadFile, isLast);
                else if (operation == "UploadThumbnail")
                    UploadThumbnail(fieldName, ref uploadFile, isLast);
                else
                    throw new Exception("lang_header_param");
            }

            /// <summary>
            /// Maps a picture Guid to its inner int id through the data layer, with no right check.
            /// </summary>
            public int GetInnerIDFromGuid(Guid guid)
            {
                return Dal.GetInnerIDFromGuid(guid);
            }

            public Guid GetGuidFromInnerID(object id)
            {

                return Dal.GetGuidFromInnerID(id);
            }

            /// <summary>
            /// With right checks on, a non-Guid id is first looked up as a Guid so ValidateRight
            /// can check it. The read receives the id in its original form.
            /// </summary>
            public Dictionary<string, object> Get(object id)
            {
                if (CheckRight)
                {
                    Guid idGuid;
                    if (id is Guid) idGuid = (Guid)id;
                    else idGuid = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Get", idGuid);
                }

                return Dal.Get(id);
            }

            /// <summary>
            /// Normalizes the item in place and writes it. The picture Guid key follows the same
            /// rule as in Goods.Add: it is created when missing or empty and parsed when given as
            /// text.
            /// </summary>
            public Guid Add(Dictionary<string, object> item)
            {
                if (CheckRight)
                {
                    ValidateRight("Add", Guid.Empty);
                }

                if (!item.ContainsKey("P1856_29_20") || item["P1856_29_20"].ToString() == string.Empty)
                    item["P1856_29_20"] = Guid.NewGuid();
                else if (!(item["P1856_29_20"] is Guid))
                    item["P1856_29_20"] = new Guid(item["P1856_29_20"].ToString());
                // The goods Guid must be present and parse as a Guid, or already be one. A null
                // value from a missing GoodsID throws on ToString.
                if (!(item["P1856_29_22"] is Guid))
                    item["P1856_29_22"] = new Guid(item["P1856_29_22"].ToString());
                // An empty spec option id, or the text of Guid.Empty, is stored as DBNull; any
                // other text must parse as a Guid.
                if (item.ContainsKey("P1856_29_423"))
                {
                    string strSpecOptionID = item["P1856_29_423"].ToString();
                    if (strSpecOptionID == string.Empty || strSpecOptionID == Guid.Empty.ToString()) item["P1856_29_423"] = DBNull.Value;
                    else item["P1856_29_423"] = new Guid(strSpecOptionID);
                }
                if (item.ContainsKey("P1856_29_23"))
                {
                    string strURL = Convert.ToString(item["P1856_29_23"]);
                    if (string.IsNullOrEmpty(strURL)) item["P1856_29_23"] = DBNull.Value;
                }
                if (item.ContainsKey("P1856_29_444"))
                {
                    string strThumbUrl = Convert.ToString(item["P1856_29_444"]);
                    if (string.IsNullOrEmpty(strThumbUrl)) item["P1856_29_444"] = DBNull.Value;
                }

                Dictionary<string, string> user = Manager.User;
                // Same default sub-instance rule as Goods.Add, here filling P1856_29_243 and
                // overriding any value the caller sent.
                if (user != null && user["Namespace"] != "CalbeRio.SystemModule" && Convert.ToBoolean(Manager.Instances.Select("P1810_3_56=" + InstanceID)[0]["P1810_3_452"]))
                {
                    if (!user.ContainsKey("DefaultSubInstanceIDOf" + InstanceID))
                    {
                        Exception ex = new Exception("lang_no_default_sub_instance");
                        ex.Data.Add(1, user["Name"]);
                        ex.Data.Add(2, InstanceID);
                        throw ex;
                    }
                    item["P1856_29_243"] = new Guid(user["DefaultSubInstanceIDOf" + InstanceID]);
                }

                // No user stamping or page refresh happens here; the method returns only the
                // picture Guid.
                Dal.Add(item);
                return (Guid)item["P1856_29_20"];
            }

            /// <summary>
            /// Only the URL and thumbnail keys are normalized. Other keys pass through unchanged,
            /// and no modifier is stamped.
            /// </summary>
            public void Modify(int id, Dictionary<string, object> changes)
            {
                if (CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Modify", guid);
                }

                if (changes.ContainsKey("P1856_29_23"))
                {
                    string strURL = Convert.ToString(changes["P1856_29_23"]);
                    if (string.IsNullOrEmpty(strURL)) changes["P1856_29_23"] = DBNull.Value;
                }
                if (changes.ContainsKey("P1856_29_444"))
                {
                    string strThumbUrl = Convert.ToString(changes["P1856_29_444"]);
                    if (string.IsNullOrEmpty(strThumbUrl)) changes["P1856_29_444"] = DBNull.Value;
                }

                Dal.Modify(id, changes);
            }

            /// <summary>
            /// Deletes the thumbnail file and the image file when they are existing local '/'
            /// paths, then the row. Goods.Delete calls this for each picture of a goods record it
            /// removes.
            /// </summary>
            public void Delete(int id)
            {
                if (CheckRight)
                {
                    Guid guid = Dal.GetGuidFromInnerID(id);
                    ValidateRight("Delete", guid);
                }

                Dictionary<string, object> detail = Get(id);

                string thumbFileName = detail["P1856_29_444"].ToString();
                if (thumbFileName.StartsWith("/") && File.Exists(Manager.MapPath(thumbFileName)))
                {
                    File.Delete(Manager.MapPath(thumbFileName));
                }

                string rawFileName = detail["P1856_29_23"].ToString();
                if (rawFileName.StartsWith("/") && File.Exists(Manager.MapPath(rawFileName)))
                {
                    File.Delete(Manager.MapPath(rawFileName));
                }

                Dal.Delete(id);
            }

            public DataTable List(int page, int pageSize, string condition, string sort)
            {
                if (CheckRight)
                {
                    ValidateRight("List", Guid.Empty);
                }

                return Dal.List(page, pageSize, condition, sort);
            }

            public int GetRecordCount(string condition)
            {
                return Dal.GetRecordCount(condition);
            }

            /// <summary>
            /// Mirrors Goods.UploadPicture for a picture row. The image path goes into P1856_29_23
            /// and an optional thumbnail into P1856_29_444, in the thumbnail folder's more/
            /// subfolder. There is no SmartUpdate call.
            /// </summary>
            public void UploadPicture(string fieldName, ref string uploadFile, bool isLast)
            {
                if (CheckRight)
                {
                    ValidateRight("UploadPicture", Guid.Empty);
                }

                HttpRequest request = HttpContext.Current.Request;
                int id = Convert.ToInt32(request.QueryString["ID"]);
                Dictionary<string, string> basicSettings = null;

                using (InstanceConfig config = new InstanceConfig(InstanceID, Lang, false, null))
                {
                    basicSettings = config.GetBasicSettings();
                }

                if (isLast)
                {
                    Dictionary<string, object> detail = Dal.Get(id);

                    string strOldFileName = detail["P1856_29_23"].ToString();
                    if (!strOldFileName.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && strOldFileName.StartsWith("/") && File.Exists(Manager.MapPath(strOldFileName)))
                        File.Delete(Manager.MapPath(strOldFileName));

                    Dictionary<string, object> changes = new Dictionary<string, object>();
                    changes["P1856_29_23"] = uploadFile;

                    string strFullFileName = Manager.MapPath(uploadFile);
                    if (Convert.ToBoolean(request.QueryString["MakeThumbnail"]))
                    {
                        int intThumbWidth = Convert.ToInt32(basicSettings["P1856_1_1"]);
                        int intThumbHeight = Convert.ToInt32(basicSettings["P1856_1_2"]);
                        string strFileName = Path.GetFileName(uploadFile);
                        // Trailing slashes are trimmed and "/more/" is appended, so
                        // "/upload/thumb/" becomes "/upload/thumb/more/", the same folder
                        // CreateAllThumbnail writes picture thumbnails to.
                        string strPath = basicSettings["P1856_1_4"].TrimEnd("/".ToCharArray()) + "/more/";
                        Manager.MakeSureFolderExist(Manager.MapPath(strPath));

                        strOldFileName = detail["P1856_29_444"].ToString();
                        if (!strOldFileName.Equals(strPath + strFileName, StringComparison.InvariantCultureIgnoreCase) && strOldFileName.StartsWith("/") && File.Exists(Manager.MapPath(strOldFileName)))
                            File.Delete(Manager.MapPath(strOldFileName));

                        // The same fixed-size stretch as the goods thumbnail: the full source is
                        // scaled to the configured width and height without keeping its aspect
                        // ratio.
                        Bitmap oldImage = new Bitmap(strFullFileName);
                        Bitmap newImage = new Bitmap(intThumbWidth, intThumbHeight);
                        Graphics graphics = Graphics.FromImage(newImage);
                        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        graphics.DrawImage(oldImage, new Rectangle(0, 0, intThumbWidth, intThumbHeight), new Rectangle(0, 0, oldImage.Width, oldImage.Height), GraphicsUnit.Pixel);
                        graphics.Flush();
                        graphics.Dispose();
                        oldImage.Dispose();
                        newImage.Save(Manager.MapPath(strPath + strFileName));
                        newImage.Dispose();
                        changes["P1856_29_444"] = strPath + strFileName;
                    }
                    // As with goods, the watermark goes onto the full image only after the
                    // thumbnail was drawn from it.
                    if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                        Manager.AddWaterMark(strFullFileName, Lang);

                    Dal.Modify(id, changes);
                }
                else
                {
                    // Non-last call: the picture folder plus more/, with the same system-naming
                    // choice as Goods.UploadPicture.
                    string strPath = basicSettings["P1856_1_5"].TrimEnd("/".ToCharArray()) + "/more/";
                    Manager.MakeSureFolderExist(Manager.MapPath(strPath));

                    if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                        uploadFile = strPath + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                    else
                        uploadFile = strPath + uploadFile;
                }
            }

            /// <summary>
            /// Same two-mode thumbnail handler as Goods.UploadThumbnail, but the path is stored in
            /// P1856_29_444 and the folder is the thumbnail folder's more/ subfolder.
            /// </summary>
            public void UploadThumbnail(string fieldName, ref string uploadFile, bool isLast)
            {
                if (CheckRight)
                {
                    ValidateRight("UploadThumbnail", Guid.Empty);
                }

                HttpRequest request = HttpContext.Current.Request;
                int id = Convert.ToInt32(request.QueryString["ID"]);

                if (isLast)
                {
                    Dictionary<string, object> detail = Dal.Get(id);
                    string strOldFileName = detail["P1856_29_444"].ToString();
                    if (!strOldFileName.Equals(uploadFile, StringComparison.InvariantCultureIgnoreCase) && strOldFileName.StartsWith("/") && File.Exists(Manager.MapPath(strOldFileName)))
                        File.Delete(Manager.MapPath(strOldFileName));

                    if (Convert.ToBoolean(request.QueryString["AddWaterMark"]))
                        Manager.AddWaterMark(Manager.MapPath(uploadFile), Lang);

                    Dictionary<string, object> changes = new Dictionary<string, object>();
                    changes["P1856_29_444"] = uploadFile;
                    Dal.Modify(id, changes);
                }
                else
                {
                    Dictionary<string, string> basicSettings = null;

                    using (InstanceConfig config = new InstanceConfig(InstanceID, Lang, false, null))
                    {
                        basicSettings = config.GetBasicSettings();
                    }
                    string strPath = basicSettings["P1856_1_4"].TrimEnd("/".ToCharArray()) + "/more/";
                    Manager.MakeSureFolderExist(Manager.MapPath(strPath));

                    if (Convert.ToBoolean(request.QueryString["UploadFileNameBySystem"]))
                        uploadFile = strPath + id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(uploadFile);
                    else
                        uploadFile = strPath + uploadFile;
                }
            }

            /// <summary>
            /// Typed view of DalBase as the picture data interface used by every data call in this
            /// class.
            /// </summary>
            private ElleRex.GoodsModule.Dal.Goods.IPictures Dal
            {
                get
                {
                    return (ElleRex.GoodsModule.Dal.Goods.IPictures)DalBase;
                }
            }

            #region IObject Members
            /// <summary>
            /// Forwards IObject.Manager to this object's Manager property, the same way Goods does.
            /// </summary>
            CalbeRio.IManager CalbeRio.IObject.Manager
            {
                get
                {
                    return this.Manager;
                }
                set
                {
                    this.Manager = value;
                }
            }
            #endregion
        }
    }
}
