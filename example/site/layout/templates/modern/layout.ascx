<%@ Control Language="C#" %><div class="layout">modern layout</div>
