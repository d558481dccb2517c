/*
 * Checks logistics (shipping) templates and delivery templates through their controllers and
 * through `LogisticsTemplatePresenter`, which reports each result to a recording view. System
 * templates are the rows with `isBase=1`. Saving a system template produces a user copy whose
 * prototype is the system template, and system templates reject deletion and modification. Two DTO
 * families are in use: the `NetShopClientDTO` types go to and from the presenter and view, and the
 * `NetShop.Client.DTO` types go to and from the controllers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DataUtil;
using NetShop.Client.Controller;
using NetShop.Client.DTO;
using NetShopClientIView;
using NetShopClientPresenter;
using Xunit;

namespace NetShop.Tests
{
    public class LogisticsTemplateTests : TestBase
    {
        /// <summary>
        /// Keeps only the arguments of the latest callback, so each assertion must read the view
        /// right after the presenter call it checks.
        /// </summary>
        private class View : ILogisticsTemplateView
        {
            public List<NetShopClientDTO.LogisticsTemplateDTO> Loaded;
            public NetShopClientDTO.LogisticsTemplateDTO Committed;
            public NetShopClientDTO.LogisticsTemplateDTO Reduced;
            public Exception Ex;

            public void AfterLoadTmp(List<NetShopClientDTO.LogisticsTemplateDTO> lgstTmpDTO, Exception ex) { Loaded = lgstTmpDTO; Ex = ex; }
            public void AfterLoad(List<NetShopClientDTO.LogisticsTemplateDTO> lgstTmpDTO, Exception ex) { Loaded = lgstTmpDTO; Ex = ex; }
            public void AfterCommit(Exception ex, NetShopClientDTO.LogisticsTemplateDTO shipTemplate) { Committed = shipTemplate; Ex = ex; }
            public void AfterDelete(Exception ex) { Ex = ex; }
            public void AfterSaveTmp(Exception ex) { Ex = ex; }
            public void AfterReduction(NetShopClientDTO.LogisticsTemplateDTO dto, Exception ex) { Reduced = dto; Ex = ex; }
            public void AfterGetShipCompanyName(Exception ex, string shipCompanyName) { Ex = ex; }
        }

        /// <summary>
        /// Finds the system template of one ship company by looking for the row with `isBase=1`.
        /// </summary>
        private static int SystemTemplateId(int shipCompanyId)
        {
            return DbUtil.GetIntBySql("select id from sys_shipTemplate where isBase=1 and shipCompanyId={0}", shipCompanyId);
        }

        /// <summary>
        /// `show` filters on the shown flag, and null lists all templates. The assertion requires
        /// the load to report no exception.
        /// </summary>
        private static List<LogisticsTemplateDTO> List(bool? show)
        {
            List<LogisticsTemplateDTO> list;
            Assert.Null(new LogisticsTemplateController().OnLoadTmp(show, out list));
            return list;
        }

        [Fact]
        public void AddLgstTmp_CopiesTheCompanysSystemTemplate_ThePresenterEditsIt_AndTheListShowsItInsteadOfTheSystemOne()
        {
            AddLgstTmpDTO add = new AddLgstTmpDTO();
            add.LogisticsTemplateDTO.Name = "我的顺丰";
            add.LogisticsTemplateDTO.ShipCompanyId = 1;
            Exception ex;
            // The new template is not a system template, and its `PrototypeId` points to company
            // 1's system template.
            LogisticsTemplateDTO added = new AddLgstTmpController().OnCommit(add, out ex).LogisticsTemplateDTO;

            Assert.Null(ex);
            Assert.True(added.LogisticsId > 0);
            Assert.False(added.IsBase);
            Assert.Equal(SystemTemplateId(1), added.PrototypeId);
            View view = new View();
            LogisticsTemplatePresenter presenter = new LogisticsTemplatePresenter(view);
            presenter.OnLoad(new NetShopClientDTO.LogisticsTemplateDTO { LogisticsId = added.LogisticsId });
            NetShopClientDTO.LogisticsTemplateDTO loaded = view.Loaded.Single();
            // The copy is expected to carry all 17 item rows of the system template.
            Assert.Equal(17, loaded.Items.Rows.Count);
            NetShopClientDTO.LogisticsTemplateDTO edited = new NetShopClientDTO.LogisticsTemplateDTO { Name = "顺丰大单", ShipCompanyId = 1, IsShow = false, Width = 240, Height = 130, Items = loaded.Items };
            // Committing with `IsShow=false` moves the copy out of the shown list, which is why
            // `List(false)` below returns just it.
            presenter.OnCommit(edited, loaded);
            Assert.Null(view.Ex);
            Assert.Equal(added.LogisticsId, view.Committed.logisticsId);

            Assert.Equal(new[] { "EMS", "申通快递", "圆通速递" }, List(true).Select(t => t.Name));
            LogisticsTemplateDTO hidden = List(false).Single();
            Assert.Equal("顺丰大单", hidden.Name);
            Assert.Equal(240, hidden.Width);
            // Three shown templates plus the hidden copy make 4.
            Assert.Equal(4, List(null).Count);
        }

        [Fact]
        public void CopyTemplate_ACopyIsListed_ACopyOfADeletedTemplateTellsTheView()
        {
            View view = new View();
            LogisticsTemplatePresenter presenter = new LogisticsTemplatePresenter(view);
            NetShopClientDTO.AddLgstTmpDTO copy = new NetShopClientDTO.AddLgstTmpDTO();
            copy.LogisticsTemplateDTO.Name = "EMS副本";
            copy.LogisticsTemplateDTO.PrototypeId = SystemTemplateId(2);
            presenter.OnSaveTmp(copy);
            Assert.Null(view.Ex);
            Assert.Contains(List(null), t => t.Name == "EMS副本");

            // 99999 names no template, so the copy fails and the error reaches the view through
            // `AfterSaveTmp`.
            copy.LogisticsTemplateDTO.PrototypeId = 99999;
            presenter.OnSaveTmp(copy);
            Assert.Equal("该快递公司没有系统模板", view.Ex.Message);
        }

        [Fact]
        public void SavingASystemTemplateMakesTheUsersCopy_ReductionGivesTheSavedValues_RefreshGivesTheCopyTheSystemLayout_AndASystemTemplateCantBeDeleted()
        {
            View view = new View();
            LogisticsTemplatePresenter presenter = new LogisticsTemplatePresenter(view);
            presenter.OnLoad(new NetShopClientDTO.LogisticsTemplateDTO { LogisticsId = SystemTemplateId(2) });
            NetShopClientDTO.LogisticsTemplateDTO system = view.Loaded.Single();
            int systemId = system.LogisticsId;
            Assert.True(system.IsBase);
            DataTable items = system.Items.Copy();
            // Removing one of the 17 rows leaves 16 in the committed copy, the count the reduction
            // below returns.
            items.Rows.RemoveAt(0);
            items.Rows[0]["remark"] = "易碎";
            // Committing against the system template does not change it: a new non-base row is
            // made with the system id as its prototype.
            presenter.OnCommit(new NetShopClientDTO.LogisticsTemplateDTO { Name = "我的EMS", ShipCompanyId = 2, IsShow = true, Width = 100, Height = 50, Items = items }, system);

            NetShopClientDTO.LogisticsTemplateDTO copy = view.Committed;
            Assert.False(copy.isBase);
            Assert.Equal(systemId, copy.prototypeId);
            Assert.NotEqual(systemId, copy.logisticsId);
            Assert.Equal(17, new LogisticsTemplateController().OnReduction(new LogisticsTemplateDTO { LogisticsId = systemId }, out _).Items.Rows.Count);
            // Reduction reloads the stored values, so the unsaved name passed in is replaced by
            // the committed "我的EMS".
            presenter.onReduction(new NetShopClientDTO.LogisticsTemplateDTO { LogisticsId = copy.logisticsId, Name = "未保存的名称" });
            Assert.Equal("我的EMS", view.Reduced.Name);
            Assert.Equal(16, view.Reduced.Items.Rows.Count);

            // Refreshing gives the copy the system layout again, with width 230 and all 17 rows,
            // while the copy keeps its own name.
            new LogisticsTemplateController().ReflashSelfTemplateBySys();
            presenter.onReduction(new NetShopClientDTO.LogisticsTemplateDTO { LogisticsId = copy.logisticsId });
            Assert.Equal("我的EMS", view.Reduced.Name);
            Assert.Equal(230, view.Reduced.Width);
            Assert.Equal(17, view.Reduced.Items.Rows.Count);

            Exception ex = new LogisticsTemplateController().OnDelete(systemId);
            Assert.Equal("系统模板不能删除", ex.Message);
            // Deleting the copy succeeds and also removes its `sys_shipTemplateItem` rows, while
            // the system template stays listed.
            Assert.Null(new LogisticsTemplateController().OnDelete(copy.logisticsId));
            Assert.Contains(List(null), t => t.LogisticsId == systemId);
            Assert.Equal(0, DbUtil.GetIntBySql("select count(*) from sys_shipTemplateItem where shipTemplateId={0}", copy.logisticsId));
        }

        [Fact]
        public void DeliveryTmp_SavesListsAndDeletesTheUsersTemplates_NamesAreKnown_AndSystemOnesStay()
        {
            DeliveryTmpController controller = new DeliveryTmpController();
            Assert.Null(controller.OnSave(new DeliveryTemplateDTO { Name = "带简称", ColumnNames = "rowNumber,shortTitle,nums" }));
            Assert.Null(controller.OnSave(new DeliveryTemplateDTO { Name = "不用的", IsShow = false }));

            List<DeliveryTemplateDTO> shown;
            // Only "带简称" is shown, since "不用的" was saved with `IsShow=false`. The shown list holds
            // user templates, and the system ones come from `GetSystemTmpList`.
            Assert.Null(controller.OnLoadTmp(true, out shown));
            DeliveryTemplateDTO own = shown.Single();
            Assert.Equal("rowNumber,shortTitle,nums", own.ColumnNames);
            Assert.Equal(new[] { "标准发货单", "简洁发货单" }, controller.GetSystemTmpList(true).Select(t => t.Name));
            Assert.Equal(4, controller.GetSystemTmpList(null).Count);
            // `isHasTmpName` finds both system and user template names and returns null for an
            // unknown name.
            Assert.NotNull(controller.isHasTmpName("标准发货单"));
            Assert.NotNull(controller.isHasTmpName("带简称"));
            Assert.Null(controller.isHasTmpName("没有的"));

            DeliveryTemplateDTO system = controller.GetSystemTmpList(true)[0];
            Assert.Equal("系统模板不能删除", controller.OnDelete(system.Id).Message);
            system.Name = "改名";
            // A system template is refused on save once its name changes.
            Assert.Equal("系统模板不能修改", controller.OnSave(system).Message);
            Assert.Null(controller.OnDelete(own.Id));
            List<DeliveryTemplateDTO> all;
            controller.OnLoadTmp(null, out all);
            // After deleting the shown user template, only the hidden one remains among the user
            // templates.
            Assert.Equal(new[] { "不用的" }, all.Select(t => t.Name));
        }
    }
}
